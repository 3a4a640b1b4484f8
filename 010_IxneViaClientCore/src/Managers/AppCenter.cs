using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Ixnevia.Extensions;
using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;
using IxneVia.Client.Core.Windows.Dock;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// The client's application center: created by the start once the business layer
    /// (LoginSession) is initialised, it creates and holds the UI-side managers (apps,
    /// notifications, sounds) and shows the dock, the first window.
    /// </summary>
    public class AppCenter
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        private static AppCenter s_Instance;

        /// <summary>
        /// The application center, or null before the start created it.
        /// </summary>
        public static AppCenter Instance => s_Instance;

        private AppCenter()
        {
        }

        /// <summary>
        /// Creates the application center and its managers; the start calls it once, after
        /// LoginSession.Initialize.
        /// </summary>
        public static AppCenter Create()
        {
            if (s_Instance != null)
            {
                return s_Instance;
            }

            AppCenter appCenter = new AppCenter();
            appCenter.NotificationsManager = new NotificationsManager(new WindowNotification());
            appCenter.ExtensionManager = new ODKv2ExtensionManager();
            s_Instance = appCenter;
            LoginSession.Instance.IxneviaShutsDown += (sender, e) => Application.Current?.Dispatcher.BeginInvoke(new Action(() => Application.Current.Shutdown()));
            return appCenter;
        }

        /// <summary>
        /// Installs, launches and closes the apps (extensions).
        /// </summary>
        public ODKv2ExtensionManager ExtensionManager { get; private set; }

        /// <summary>
        /// The app service the app-facing APIs use: the extension manager.
        /// </summary>
        public IExtensionsService ExtensionsService => ExtensionManager;

        public INotificationsManager NotificationsManager { get; private set; }

        /// <summary>
        /// Set from the command line: the start throws after the dock is up, to test the crash
        /// handling.
        /// </summary>
        public bool SimulateCrashOnStartup { get; set; }

        #region Dock

        /// <summary>
        /// Creates the dock when it does not exist and shows it; with i_Activate it is also
        /// brought to the front.
        /// </summary>
        public WindowDock StartShowDock(bool i_Activate = false)
        {
            WindowDock dock = WindowsManager.Instance.GetWindowInstance<WindowDock>();
            if (Application.Current.MainWindow == null || !Application.Current.MainWindow.IsLoaded)
            {
                Application.Current.MainWindow = dock;
            }

            dock.ShowDock();
            if (i_Activate)
            {
                WindowsManager.ShowAndActivateWindow(dock);
            }

            if (SimulateCrashOnStartup)
            {
                SimulateCrashOnStartup = false;
                throw new InvalidOperationException("Simulated crash on startup");
            }

            return dock;
        }

        /// <summary>
        /// Shows the dock with the intro played from the given point (the store's button); the
        /// callback runs when the intro ends.
        /// </summary>
        public void StartShowDockWithStoreIntro(Point i_Location, Action i_Callback)
        {
            WindowDock dock = StartShowDock();
            ((IIntroducibleDock)dock).ShowUndockedIntro(i_Location, i_Callback);
        }

        /// <summary>
        /// Shows the dock and opens the app store (the marketplace window); i_Origin says what
        /// asked for it.
        /// </summary>
        public void LaunchIxneviaDockAndAppstore(string i_Origin)
        {
            s_Logger.LogInfo("Launching dock and app store from " + i_Origin);
            StartShowDock(true);
            WindowsManager.Instance.OpenWindow<WindowMarketplace>();
        }

        /// <summary>
        /// Opens the TeamSpeak launcher window, which installs TeamSpeak when it is missing.
        /// </summary>
        public void InstallAndOrShowTeamSpeak()
        {
            WindowsManager.Instance.ShowTeamSpeakWindow();
        }

        #endregion

        /// <summary>
        /// Starts a new instance of the client with the given arguments and shuts this one down.
        /// </summary>
        public static void ApplicationRestart(string[] i_Args)
        {
            string arguments = string.Join(" ", (i_Args ?? new string[0]).Select(arg => arg.Contains(" ") ? "\"" + arg + "\"" : arg));
            Process.Start(Process.GetCurrentProcess().MainModule.FileName, arguments);
            LoginSession.Instance.InvokeIxneviaShutdown(true, ShutdownReason.Restart);
        }
    }
}
