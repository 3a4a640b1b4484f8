/*
 * Acts as the client's window-operating logic: callers ask it to open or close notification,
 * web-app, authorization and Flash download windows, and it raises matching events for the UI to
 * handle, dropping requests that have no subscriber. It also holds the widget visibility and
 * browser-widget flags, raising a change event only when a value really changes.
 * InitWindowsManagerBL wires system display changes, overlay resolution and foreground changes,
 * and game termination into the one ResolutionManager it owns. It reads
 * LoginSession.Instance.OverlayService and its Model without null checks, so it must run after
 * they exist and only once, or handlers are subscribed twice.
 */
namespace IxneVia.Client.BL.Managers
{
using System;
using System.Windows;
using System.Windows.Threading;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.Services;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.CommonUtils.Logging;
using Microsoft.Win32;

    /// <summary>
    /// Logic for windows manager (operating the various windows of of the client)
    /// </summary>
    public class WindowsManagerBL : IWindowsManagerBL
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        /// <summary>
        /// Backing field of WidgetVisiblitiy; writing it directly skips the change event.
        /// </summary>
        public eWidgetVisibility m_WidgetVisibility;
		/// <summary>
		/// Backing field of BrowserWidgetIsVisible; writing it directly skips the change event.
		/// </summary>
		public bool m_BrowserWidgetIsVisible;

        public void InitWindowsManagerBL()
        {
            // subscribe to display settings changes
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

            LoginSession.Instance.OverlayService.ResolutionChanged += OverlayService_ResolutionChanged;
            LoginSession.Instance.OverlayService.Model.InForegroundChanged += OverlayService_ForegroundChanged;

            // Only the game manager is optional here; when it is absent, game termination never
            // reaches the resolution manager.
            if (LoginSession.Instance.GamesManager != null)
                LoginSession.Instance.GamesManager.GameTerminated += GamesManager_GameTerminated;
        }

        ~WindowsManagerBL()
        {
        }

        /// <summary>
        /// Created with the object and never replaced in this class, so the ResolutionManager
        /// property and every handler share this one instance.
        /// </summary>
        private ResolutionManager m_ResolutionManager = new ResolutionManager();

        #region IWindowsManagerBL Members
        // the various actions the window manager needs to take care of.
        #region OpenNotifcationWindow
        public event EventHandler<OpenMessageBoxWindowEventArgs> OpenNotificationWindow;
        private void onOpenNotificationWindow(OpenMessageBoxWindowEventArgs i_Args)
        {
            // With no subscriber the request is silently dropped; the other raise helpers below
            // follow the same rule.
            if (OpenNotificationWindow != null)
            {
                OpenNotificationWindow(this, i_Args);
            }
        }

        public event EventHandler<OpenGenericWebappWindowEventArgs> OpenGenericWebappWindow;
        private void onOpenGenericWebAppWindow(OpenGenericWebappWindowEventArgs i_Args)
        {
            if (OpenGenericWebappWindow != null)
            {
                OpenGenericWebappWindow(this, i_Args);
            }
        }

        public void DoOpenNotificationWindow(MessageBoxWindowProperties i_MessageBoxWindowProperties, string i_WindowID)
        {
            onOpenNotificationWindow(
                new OpenMessageBoxWindowEventArgs()
                {
                    MessageBoxWindowProperties = i_MessageBoxWindowProperties,
                    WindowID = i_WindowID
                });
        }

        public void DoOpenNotificationWindow(MessageBoxWindowProperties i_MessageBoxWindowProperties, eWindowID i_WindowID)
        {
            // The enum overload sends the member's name, so both overloads reach subscribers as
            // the same string id.
            DoOpenNotificationWindow(i_MessageBoxWindowProperties, i_WindowID.ToString());
        }

        /// <summary>The window id of that name; None for a name that is no window id.</summary>
        private static eWindowID WindowIdFromName(string i_WindowID)
        {
            // This overload matches names case-sensitively and also accepts numeric strings; its
            // result is ignored, so a failed parse returns the enum default.
            Enum.TryParse(i_WindowID, out eWindowID windowId);
            return windowId;
        }

        public void DoOpenGenericWebAppWindow(string i_WindowID, string i_Url, bool i_NewInstance)
        {
            // Unlike notification windows, web-app windows carry the parsed enum id, so an unknown
            // name reaches subscribers as the default value.
            onOpenGenericWebAppWindow(
                new OpenGenericWebappWindowEventArgs()
                {
                    WindowID = WindowIdFromName(i_WindowID),
                    Url = i_Url,
                    NewInstance = i_NewInstance
                });
        }
        #endregion
        #region OpenFlashDownload
        /// <summary>
        /// Raised when a page needs the Flash player; the client opens its download window.
        /// </summary>
        public event EventHandler OpenFlashDownloadWindow;

        public void OpenFlashDownload()
        {
            OpenFlashDownloadWindow?.Invoke(this, EventArgs.Empty);
        }
        #endregion
        #region OpenAuthorizationWindow
        // Open the webbrowser window for authorizing stuff
        public event EventHandler<OpenBrowserWindowEventArgs> OpenAuthorizationWindow;
        private void onOpenAuthWindow(OpenBrowserWindowEventArgs i_Args)
        {
            if (OpenAuthorizationWindow != null)
            {
                OpenAuthorizationWindow(this, i_Args);
            }
        }
        #endregion

        #region BrowseToUri
        public event BrowserWindowUrlChangedCallback BrowseToUri;
        private void onBrowseToUri(Uri i_Uri)
        {
            if (BrowseToUri != null)
            {
                BrowseToUri(i_Uri);
            }
        }
        #endregion

        public  void OpenAuthWindow(OpenBrowserWindowEventArgs args)
        {
            onOpenAuthWindow(args);
        }
       
        #region CloseAuthorizationWindow

        public event Action<string> CloseAuthorizationWindow;
       
        /// <summary>
        /// Only the window id is passed, with no sender, so subscribers pick which authorization
        /// window to close by that id alone.
        /// </summary>
        public void CloseAuthWindow(string windowId)
        {
            if (CloseAuthorizationWindow != null)
                CloseAuthorizationWindow(windowId);
        }
        #endregion

        // Sets paramters for opening the authorization window
        public void OpenAuthWindow(string i_Url, BrowserWindowStateChangedCallback i_BrowserWindowStateChangedCallback, BrowserWindowUrlChangedCallback i_BrowserWindowUrlChangedCallback, bool i_HiddenWindow, string i_WindowID)
        {
            // Packs the separate values into the same args type as the other overload, so both
            // reach subscribers through one event.
            OpenBrowserWindowEventArgs args = new OpenBrowserWindowEventArgs
            {
                WindowIsHidden = i_HiddenWindow,
                WindowID = i_WindowID,
                Url = i_Url,
                BrowserWindowStateChangedCallback = i_BrowserWindowStateChangedCallback,
                BrowserWindowUrlChangedCallback = i_BrowserWindowUrlChangedCallback
            };

            onOpenAuthWindow(args);
        }

        #endregion

        #region props
        // Singlton objects owned by BL
        private HotkeyUtils keyBindingManager { get { return LoginSession.Instance.KeyBindingManager; } }

        public ResolutionManager ResolutionManager
        {
            get { return m_ResolutionManager; }
        }
        // the type of widgets we currently have
        // this is our logical enum, not ixnevia's
        public eWidgetVisibility WidgetVisiblitiy
        {
            get { return m_WidgetVisibility; }
            set
            {
                // Assigning the current value raises nothing, so subscribers see only real
                // changes.
                if (m_WidgetVisibility != value)
                {
                    m_WidgetVisibility = value;
                    onWidgetVisiblitiyChanged();
                }
            }
        }
        public event EventHandler WidgetVisiblitiyChanged;
        private void onWidgetVisiblitiyChanged()
        {
            if (WidgetVisiblitiyChanged != null)
            {
                WidgetVisiblitiyChanged(this, System.EventArgs.Empty);
            }
        }

        // a property that expressed whether there's a visible browser widget, is set from the ViewModel
        public bool BrowserWidgetIsVisible
        {
            get { return m_BrowserWidgetIsVisible; }
            set
            {
                // Same-value assignments are ignored, as with WidgetVisiblitiy.
                if (m_BrowserWidgetIsVisible != value)
                {
                    m_BrowserWidgetIsVisible = value;
                    onBrowserWidgetIsVisibleChanged();
                }
            }
        }
        public event EventHandler BrowserWidgetIsVisibleChanged;
        private void onBrowserWidgetIsVisibleChanged()
        {
            if (BrowserWidgetIsVisibleChanged != null)
            {
                BrowserWidgetIsVisibleChanged(this, System.EventArgs.Empty);
            }
        }
        #endregion

        #region Private functions

        private void GamesManager_GameTerminated(GameInfo i_GameInfo)
        {
            // The terminated game's details are not used; the resolution manager is only told that
            // a game ended.
            m_ResolutionManager?.GameTerminated();
        }

        private void OverlayService_ResolutionChanged(object sender, ResolutionChangeEventArgs e)
        {
            try
            {
                // Errors are logged and kept here, so an exception in the resolution manager does
                // not reach the overlay service that raised the event.
                m_ResolutionManager?.NotifyGameResolutionChanged(e);
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Notify game-resolution changed error", ex);
            }
        }


        // The display settings changed event occurs when the screen resolution is changed,
        // when the number of display monitors is changed, or when the primary monitor is changed.
        private void SystemEvents_DisplaySettingsChanged(object sender, System.EventArgs e)
        {
             
            // WPF's SystemParameters gives the primary screen's size in device-independent units,
            // not physical pixels, and only the primary monitor is reported even when the change
            // was to another display.
            m_ResolutionManager.NotifyDesktopResolutionChanged(SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);
        }

        private void OverlayService_ForegroundChanged(object sender, ForegroundChangedEventArgs e)
        {
            // Only the foreground flag is passed on; the resolution manager decides what a
            // foreground change means.
            m_ResolutionManager.NotifyForegroundChange(e.IsInForeground);
        }

        #endregion
    }
}
