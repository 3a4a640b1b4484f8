using System.Collections.Generic;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using IxneVia.Client.Core.ODKv2.Games;
using IxneVia.Client.Core.ODKv2.Games.Launchers;
using IxneVia.Client.Core.ODKv2.Profile;

namespace IxneVia.Client.Core.ODKv2
{
    /// <summary>
    /// The root of the API an app page reaches as "ixnevia": its windows, the app itself and its
    /// files, games and their events, benchmarking, campaigns and the profile. The game events
    /// provider's API is there only for the game events provider app.
    /// </summary>
    public class IxneviaAPI : ODKv2APILocalHelper, global::Ixnevia.ODK.Common.ODKv2API.IIxneviaAPI
    {
        public IxneviaAPI(IWebBrowser i_BrowserView, Extension i_Extension)
            : base(i_BrowserView, i_Extension)
        {
            m_Windows = new IxneviaWindows(i_BrowserView, i_Extension, this);
            m_Extensions = new IxneviaExtensions(i_BrowserView, i_Extension, this, "extensions");
            games = new IxneviaGames(i_BrowserView, i_Extension, this);
            m_Benchmarking = new IxneviaBenchmarking(i_BrowserView, i_Extension, this);
            m_Campaigns = new IxneviaCampaigns(i_BrowserView, i_Extension, this);
            profile = new IxneviaProfile(i_BrowserView, i_Extension, this);
            m_Utils = new IxneviaUtils(i_BrowserView, i_Extension, this);
            settings = new IxneviaSettings(i_BrowserView, i_Extension, this);
        }

        protected override string Name => "ixnevia";

        private readonly IxneviaWindows m_Windows;
        private readonly IxneviaExtensions m_Extensions;
        private readonly IxneviaBenchmarking m_Benchmarking;
        private readonly IxneviaCampaigns m_Campaigns;
        private readonly IxneviaUtils m_Utils;

        public ODKv2API.IIxneviaWindows windows => m_Windows;
        public ODKv2API.IIxneviaExtensions extensions => m_Extensions;
        public IxneviaGames games { get; }
        public ODKv2API.IIxneviaBenchmarking benchmarking => m_Benchmarking;
        public ODKv2API.IIxneviaCampaigns campaigns => m_Campaigns;
        public IxneviaProfile profile { get; }
        public ODKv2API.IIxneviaUtils utils => m_Utils;
        public IxneviaSettings settings { get; }

        public string UID => Extension?.UID;

        public IxneviaGameEventsProvider IxneviaGameEventsProvider => games.events.provider as IxneviaGameEventsProvider;
        public IxneviaLauncherEventsProvider IxneviaLauncherEventsProvider => games.launchers?.provider;

        /// <summary>
        /// The API objects the page may not call: the internal ones unless the app may use them.
        /// </summary>
        public List<string> ExcludedApis { get; } = new List<string>();

        public override void Dispose()
        {
            m_Windows.Dispose();
            m_Extensions.Dispose();
            games.Dispose();
            m_Benchmarking.Dispose();
            m_Campaigns.Dispose();
            profile.Dispose();
            m_Utils.Dispose();
            settings.Dispose();
            base.Dispose();
        }
    }

    /// <summary>
    /// "ixnevia.windows": the window the page is in.
    /// </summary>
    public class IxneviaWindows : ODKv2APILocalHelper, ODKv2API.IIxneviaWindows
    {
        public IxneviaWindows(IWebBrowser i_BrowserView, IExtension i_Extension, ODKv2APILocalHelper parent)
            : base(i_BrowserView, i_Extension, parent)
        {
        }

        protected override string Name => "windows";

        public Windows.IODKWindow GetCurrentWindow() => ParentWindow;

        public void bringToFront()
        {
            ParentWindow?.Dispatcher.BeginInvoke(new System.Action(() => ParentWindow?.BringToFront()));
        }

        /// <summary>
        /// Opens a window of an app that is no web app (a giveaway) from its stored window data,
        /// as a web app's windows are made; null when the factory made none or no WPF window.
        /// </summary>
        public static Windows.WindowODKGeneric CreateExtensionWindow(Extension i_Extension, IxneVia.Client.BL.ODKAdapters.ExtensionWindowData i_WindowData, string i_WindowId, string i_CallerName)
        {
            var data = Windowing.WindowCreator.CreateWindowDataFromSetting(i_WindowId, i_WindowData, i_Extension.ExtensionData.DisplayName, i_CallerName);
            var window = ODKWindowFactory.CreateWindow(i_Extension, data, true) as Windows.WindowODKGeneric;
            if (window != null)
                window.Extension = i_Extension;
            return window;
        }

        /// <summary>
        /// Gives an app's own WPF window (one that is no app window) the app's window icon, else
        /// its icon; with neither the window keeps its icon.
        /// </summary>
        public static void SetWindowIcon(Extension i_Extension, System.Windows.Window i_Window)
        {
            var metadata = (i_Extension?.ExtensionData as IxneVia.Client.BL.ODKAdapters.ExtensionData)?.Metadata;
            var bitmap = metadata?.WindownIcon ?? metadata?.Icon;
            if (bitmap == null)
                return;

            var stream = new System.IO.MemoryStream();
            using (var icon = IxneVia.Client.BL.Utils.IconUtil.CreateIcon(bitmap))
                icon.Save(stream);
            stream.Position = 0;
            i_Window.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(stream);
        }
    }

    /// <summary>
    /// "ixnevia.utils": opening pages in the user's browser.
    /// </summary>
    public class IxneviaUtils : ODKv2APILocalHelper, ODKv2API.IIxneviaUtils
    {
        public IxneviaUtils(IWebBrowser i_BrowserView, IExtension i_Extension, ODKv2APILocalHelper parent)
            : base(i_BrowserView, i_Extension, parent)
        {
        }

        protected override string Name => "utils";

        public void openUrlInDefaultBrowser(string url)
        {
            IxneVia.Client.CommonUtils.Web.WebUtils.OpenUrlInDefaultBrowser(url);
        }
    }

    /// <summary>
    /// "ixnevia.settings": the capture settings (the folder captures go to).
    /// </summary>
    public class IxneviaSettings : ODKv2APILocalHelper, ODKv2API.IIxneviaSettings
    {
        private readonly IxneviaCaptureSettings m_Capture;

        public IxneviaSettings(IWebBrowser i_BrowserView, IExtension i_Extension, ODKv2APILocalHelper parent)
            : base(i_BrowserView, i_Extension, parent)
        {
            m_Capture = new IxneviaCaptureSettings(i_BrowserView, i_Extension, this);
        }

        protected override string Name => "settings";

        public global::Ixnevia.ODK.Common.ODKv2API.IIxneviaCaptureSettings capture => m_Capture;

        public override void Dispose()
        {
            m_Capture.Dispose();
            base.Dispose();
        }
    }

    /// <summary>
    /// "ixnevia.games": the game events (with their provider, for the provider app), the tracked
    /// games and the launchers' events provider.
    /// </summary>
    public class IxneviaGames : ODKv2APILocalHelper, ODKv2API.IIxneviaGames
    {
        public IxneviaGames(IWebBrowser i_BrowserView, Extension i_Extension, ODKv2APILocalHelper parent)
            : base(i_BrowserView, i_Extension, parent)
        {
            bool isProvider = i_Extension is ExtensionGameEventsProvider;
            events = new Games.IxneviaGameEvents(i_BrowserView, i_Extension, isProvider, this);
            if (i_Extension is ExtensionWebApp webApp)
                m_Tracked = new IxneviaTrackedGames(i_BrowserView, webApp, this, "tracked");
            if (isProvider)
                launchers = new IxneviaLaunchers(i_BrowserView, i_Extension, this);
        }

        protected override string Name => "games";

        private readonly IxneviaTrackedGames m_Tracked;

        public Games.IxneviaGameEvents events { get; }
        public ODKv2API.IIxneviaTrackedGames tracked => m_Tracked;
        public IxneviaLaunchers launchers { get; }

        public override void Dispose()
        {
            events.Dispose();
            m_Tracked?.Dispose();
            launchers?.Dispose();
            base.Dispose();
        }
    }

    /// <summary>
    /// "ixnevia.games.launchers" of the game events provider: its launchers' events provider.
    /// </summary>
    public class IxneviaLaunchers : ODKv2APILocalHelper
    {
        public IxneviaLaunchers(IWebBrowser i_BrowserView, IExtension i_Extension, ODKv2APILocalHelper parent)
            : base(i_BrowserView, i_Extension, parent)
        {
            provider = new IxneviaLauncherEventsProvider(i_BrowserView, i_Extension, this);
        }

        protected override string Name => "launchers";

        public IxneviaLauncherEventsProvider provider { get; }

        public override void Dispose()
        {
            provider.Dispose();
            base.Dispose();
        }
    }

    /// <summary>
    /// "ixnevia.profile": the user's subscriptions to the app.
    /// </summary>
    public class IxneviaProfile : ODKv2APILocalHelper, ODKv2API.IIxneviaProfile
    {
        public IxneviaProfile(IWebBrowser i_BrowserView, IExtension i_Extension, ODKv2APILocalHelper parent)
            : base(i_BrowserView, i_Extension, parent)
        {
            m_Subscriptions = new IxneviaSubscription(i_BrowserView, i_Extension, this, "subscriptions");
        }

        protected override string Name => "profile";

        private readonly IxneviaSubscription m_Subscriptions;

        public ODKv2API.IIxneviaSubscription subscriptions => m_Subscriptions;

        public override void Dispose()
        {
            m_Subscriptions.Dispose();
            base.Dispose();
        }
    }
}
