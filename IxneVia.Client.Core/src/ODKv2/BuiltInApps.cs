/*
 * Defines a fixed set of built-in apps. Each is a BuiltInAppBase subclass that passes null and an
 * icon file name to the base constructor, then overrides Launch and a set of constant identity
 * properties. Launch takes one of two paths. Browser-style apps ask the browser manager on
 * WindowsManager.Instance to open a window of a given WPF window type under an eWindowID value.
 * Chat apps build an ActionOpenMultiIMWindow set to one eIMServiceID and invoke it. Every identity
 * getter returns a constant, but the Version getters build a new Version object on each call.
 */
using Enums = IxneVia.BL.Interfaces.Enums;
using System;
using IxneVia.BL.Interfaces;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.Core.ViewModels;
using System.Windows;
using IxneVia.Client.Core.Windows;
using IxneVia.Client.BL;

namespace IxneVia.Client.Core.ODKv2
{
    /// <summary>
    /// Browser-style app: Launch opens a generic web-app window keyed by its own eWindowID value.
    /// </summary>
    public class GmailBuiltInApp : BuiltInAppBase
    {
        /// <summary>
        /// The base receives null as its first argument and the icon file name as its second; every
        /// class in this file follows the same pattern.
        /// </summary>
        public GmailBuiltInApp()
            : base(null, "Gmail.png")
        {
        }

        public override void Launch()
        {
            // The window type and the window ID are passed separately, so one type such as
            // WindowWebAppGeneric can back several apps that differ only by ID.
            WindowsManager.Instance.BrowserManagerObj.OpenWebAppWindow_OMT(typeof(WindowWebAppGeneric), Enums.eWindowID.Main_WebApp_Gmail);
        }

        public override string Name
        {
            get { return "Gmail"; }
        }

        public override string Description
        {
            get { return "Gmail"; }
        }

        public override Version Version
        {
            // Each call constructs a fresh Version, so compare values with Equals, CompareTo or
            // the Version operators rather than by reference.
            get { return new Version(1, 0, 0, 0); }
        }

        public override Version MinimumIxneviaVersion
        {
            // The string is parsed on every call, and a malformed string would throw
            // FormatException from this getter rather than at construction.
            get { return new Version("0.77.3.0"); }
        }

        public override String AccessName
        {
            // A dotted lowercase key; the eleven AccessName values in this file are all distinct,
            // and so are the Name values.
            get { return "com.ixnevia.builtin.gmail"; }
        }
    }

    /// <summary>
    /// Uses the same generic window type as the Gmail app but a different eWindowID, which is all
    /// that distinguishes the two launches.
    /// </summary>
    public class GooglePlusBuiltInApp : BuiltInAppBase
    {
        public GooglePlusBuiltInApp()
            : base(null, "GooglePlus.png")
        {
        }

        public override void Launch()
        {
            WindowsManager.Instance.BrowserManagerObj.OpenWebAppWindow_OMT(typeof(WindowWebAppGeneric), Enums.eWindowID.GooglePlus);
        }

        public override string Name
        {
            get { return "GooglePlus"; }
        }

        public override string Description
        {
            get { return "Google Plus"; }
        }

        public override Version Version
        {
            get { return new Version(1, 0, 0, 0); }
        }

        public override Version MinimumIxneviaVersion
        {
            get { return new Version("0.77.3.0"); }
        }

        public override String AccessName
        {
            get { return "com.ixnevia.builtin.googleplus"; }
        }
    }

    /// <summary>
    /// Unlike the other browser-style apps, this one opens a dedicated window type rather than the
    /// generic one.
    /// </summary>
    public class YouTubeBuiltInApp : BuiltInAppBase
    {
        public YouTubeBuiltInApp()
            : base(null, "youtube.png")
        {
        }
        public override void Launch()
        {
            // The window type argument is WindowYouTube, so any behaviour specific to this app
            // lives in that window class, not here.
            WindowsManager.Instance.BrowserManagerObj.OpenWebAppWindow_OMT(typeof(WindowYouTube), Enums.eWindowID.Main_WebApp_YouTube);
        }

        public override string Name
        {
            get { return "YouTube"; }
        }

        public override string Description
        {
            get { return "YouTube"; }
        }

        public override Version Version
        {
            get { return new Version(1, 0, 0, 0); }
        }
        public override Version MinimumIxneviaVersion
        {
            get { return new Version("0.77.3.0"); }
        }

        public override String AccessName
        {
            get { return "com.ixnevia.builtin.youtube"; }
        }
    }

    /// <summary>
    /// Chat-style app: Launch goes through an IM action object instead of the browser manager.
    /// </summary>
    public class YahooMessengerBuiltInApp : BuiltInAppBase
    {
        public YahooMessengerBuiltInApp()
            : base(null, "YahooMessenger.png")
        {
        }

        public override void Launch()
        {
            // The action is created fresh on each launch, and the service to open is selected only
            // through IMServiceID.
            var task = new Actions.ActionOpenMultiIMWindow
                {
                    IMServiceID = Enums.eIMServiceID.YahooMsgr
                };
            // InvokeManual runs the action immediately from this call; nothing here keeps a
            // reference to it afterwards.
            task.InvokeManual();
        }

        public override string Name
        {
            get { return "YahooMessenger"; }
        }

        public override string Description
        {
            get { return "Yahoo! Messenger"; }
        }

        public override Version Version
        {
            get { return new Version(1, 0, 0, 0); }
        }

        public override Version MinimumIxneviaVersion
        {
            get { return new Version("0.77.3.0"); }
        }

        public override String AccessName
        {
            get { return "com.ixnevia.builtin.yahoomessenger"; }
        }
    }

    /// <summary>
    /// Opens the main browser window type rather than a web-app window, under the MainBrowser ID.
    /// </summary>
    public class BrowserBuiltInApp : BuiltInAppBase
    {
        public BrowserBuiltInApp()
            : base(null, "Browser.png")
        {
        }
        public override void Launch()
        {
            // The same OpenWebAppWindow_OMT entry point is used even for the full browser; only
            // the type and ID arguments change.
            WindowsManager.Instance.BrowserManagerObj.OpenWebAppWindow_OMT(typeof(WindowBrowser), Enums.eWindowID.MainBrowser);
        }

        public override string Name
        {
            get { return "Browser"; }
        }

        public override string Description
        {
            get { return "Browser"; }
        }

        public override Version Version
        {
            get { return new Version(1, 0, 0, 0); }
        }
        public override Version MinimumIxneviaVersion
        {
            get { return new Version("0.77.3.0"); }
        }

        public override String AccessName
        {
            get { return "com.ixnevia.builtin.browser"; }
        }
    }

    /// <summary>
    /// Browser-style app that reuses the generic web-app window under the IRC window ID.
    /// </summary>
    public class IRCBuiltInApp : BuiltInAppBase
    {
        public IRCBuiltInApp()
            : base(null, "irc.png")
        {
        }

        public override void Launch()
        {
            WindowsManager.Instance.BrowserManagerObj.OpenWebAppWindow_OMT(typeof(WindowWebAppGeneric), Enums.eWindowID.IRC);
        }

        public override string Name
        {
            get { return "IRC"; }
        }

        public override string Description
        {
            get { return "IRC"; }
        }

        public override Version Version
        {
            get { return new Version(1, 0, 0, 0); }
        }

        public override Version MinimumIxneviaVersion
        {
            get { return new Version("0.77.3.0"); }
        }

        public override String AccessName
        {
            get { return "com.ixnevia.builtin.irc"; }
        }
    }

    /// <summary>
    /// Chat-style app that opens the multi-IM window for the GTalk service.
    /// </summary>
    public class GTalkBuiltInApp : BuiltInAppBase
    {
        public GTalkBuiltInApp()
            : base(null, "GTalk.png")
        {
        }

        public override void Launch()
        {
            var task = new Actions.ActionOpenMultiIMWindow
                {
                    IMServiceID = Enums.eIMServiceID.GTalk
                };
            task.InvokeManual();
        }

        public override string Name
        {
            get { return "GTalk"; }
        }

        public override string Description
        {
            get { return "GTalk"; }
        }

        public override Version Version
        {
            get { return new Version(1, 0, 0, 0); }
        }

        public override Version MinimumIxneviaVersion
        {
            get { return new Version("0.77.3.0"); }
        }

        public override String AccessName
        {
            get { return "com.ixnevia.builtin.gtalk"; }
        }
    }

    /// <summary>
    /// Chat-style app for the FBMsgr service; it also overrides Title.
    /// </summary>
    public class FacebookChatBuiltInApp : BuiltInAppBase
    {
        public FacebookChatBuiltInApp()
            : base(null, "Facebook-Chat.png")
        {
        }

        public override void Launch()
        {
            var task = new Actions.ActionOpenMultiIMWindow
            {
                IMServiceID = Enums.eIMServiceID.FBMsgr
            };
            task.InvokeManual();
        }

        public override string Name
        {
            get { return "FacebookChat"; }
        }

        public override string Description
        {
            get { return "Facebook Chat"; }
        }

        /// <summary>
        /// Only the Facebook, Steam, XFire and Raptr chat classes override Title; the other apps
        /// fall back to whatever the base class returns.
        /// </summary>
        public override string Title
        {
            get { return "Facebook Chat"; }
        }

        public override Version Version
        {
            get { return new Version(1, 0, 0, 0); }
        }

        public override Version MinimumIxneviaVersion
        {
            get { return new Version("0.77.3.0"); }
        }

        public override String AccessName
        {
            get { return "com.ixnevia.builtin.facebookchat"; }
        }
    }

    /// <summary>
    /// Chat-style app for the Steam IM service.
    /// </summary>
    public class SteamChatBuiltInApp : BuiltInAppBase
    {
        public SteamChatBuiltInApp()
            : base(null, "steam-chat.png")
        {
        }
        public override void Launch()
        {
            var task = new Actions.ActionOpenMultiIMWindow
                {
                    IMServiceID = Enums.eIMServiceID.Steam
                };
            task.InvokeManual();
        }

        public override string Name
        {
            // Name is "Steam" while AccessName ends in "steamchat", so code matching on one of
            // these cannot use the other interchangeably.
            get { return "Steam"; }
        }

        public override string Description
        {
            get { return "Steam Chat"; }
        }

        public override string Title
        {
            get { return "Steam Chat"; }
        }

        public override Version Version
        {
            get { return new Version(1, 0, 0, 0); }
        }

        public override Version MinimumIxneviaVersion
        {
            get { return new Version("0.77.3.0"); }
        }

        public override String AccessName
        {
            get { return "com.ixnevia.builtin.steamchat"; }
        }
    }

    /// <summary>
    /// Chat-style app for the XFire IM service.
    /// </summary>
    public class XFireChatBuiltInApp : BuiltInAppBase
    {
        public XFireChatBuiltInApp()
            : base(null, "xfire-chat.png")
        {
        }

        public override void Launch()
        {
            var task = new Actions.ActionOpenMultiIMWindow        
            {
                IMServiceID = Enums.eIMServiceID.XFire
            };
            task.InvokeManual();
        }

        public override string Name
        {
            // As with Steam, Name omits the "Chat" suffix that Description, Title and AccessName
            // carry.
            get { return "XFire"; }
        }

        public override string Description
        {
            get { return "XFire Chat"; }
        }

        public override string Title
        {
            get { return "XFire Chat"; }
        }

        public override Version Version
        {
            get { return new Version(1, 0, 0, 0); }
        }

        public override Version MinimumIxneviaVersion
        {
            get { return new Version("0.77.3.0"); }
        }

        public override String AccessName
        {
            get { return "com.ixnevia.builtin.xfirechat"; }
        }
    }

    /// <summary>
    /// Chat-style app for the Raptr IM service; unlike Steam and XFire, its Name keeps the "Chat"
    /// suffix.
    /// </summary>
    public class RaptrChatBuiltInApp : BuiltInAppBase
    {
        public RaptrChatBuiltInApp()
            : base(null, "Raptr-chat.png")
        {
        }

        public override void Launch()
        {
            var task = new Actions.ActionOpenMultiIMWindow            
            {
                IMServiceID = Enums.eIMServiceID.Raptr
            };
            task.InvokeManual();
        }

        public override string Name
        {
            get { return "RaptrChat"; }
        }

        public override string Description
        {
            get { return "Raptr Chat"; }
        }

        public override string Title
        {
            get { return "Raptr Chat"; }
        }

        public override Version Version
        {
            get { return new Version(1, 0, 0, 0); }
        }

        public override Version MinimumIxneviaVersion
        {
            get { return new Version("0.77.3.0"); }
        }

        public override String AccessName
        {
            get { return "com.ixnevia.builtin.raptrchat"; }
        }
    }
}
