using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// The client's application center: created by the start once the business layer
    /// (LoginSession) is initialised, it creates and holds the UI-side managers (apps in
    /// AppCenter.Extensions.cs, notifications in AppCenter.Notifications.cs) and shows the dock,
    /// the first window (AppCenter.Dock.cs).
    /// </summary>
    public partial class AppCenter
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        private static AppCenter s_Instance;

        private bool m_Created;

        /// <summary>
        /// The application center, or null before the start's command line; its managers exist
        /// once Create has run.
        /// </summary>
        public static AppCenter Instance => s_Instance;

        private AppCenter()
        {
        }

        /// <summary>
        /// Creates the application center and its managers once the business layer is up
        /// (FollowBusinessLayerStart). When the business layer shuts down, the application ends.
        /// </summary>
        public static AppCenter Create()
        {
            AppCenter appCenter = s_Instance = s_Instance ?? new AppCenter();
            if (appCenter.m_Created)
            {
                return appCenter;
            }

            appCenter.m_Created = true;
            appCenter.createNotificationsManager();
            appCenter.createExtensionManager();
            WindowsManager.Instance.ListenToBusinessLayerWindowRequests();
            // An error of GUI work that asked to be shown is shown as an unexpected error.
            RunOnGUI.ErrorOccurred += ex => WindowsManager.Instance.MessageAndErrorWindowsManagerObj.ShowUnexpectedError(null, ex, "GUI task");
            LoginSession.Instance.IxneviaShutsDown += (sender, e) => Application.Current?.Dispatcher.BeginInvoke(new Action(() => Application.Current.Shutdown()));
            return appCenter;
        }

        /// <summary>
        /// Sets the application center going: shows the dock.
        /// </summary>
        public void Start()
        {
            s_Logger.LogInfo("Application center starting");
            Startup.StartupHelperTask.OnApplicationStart();
            startClientUpdates();
            startRemoteConfigurations();
            startPromoLayer();
            startTouchControlWindows();
            startStoreApiService();
            startListeningToOtherInstances();
            showFirstWindow();
            handleStartCommandLine();
        }

        /// <summary>
        /// Set from the command line: the start throws once the dock is up, to test the crash
        /// handling.
        /// </summary>
        public bool SimulateCrashOnStartup { get; set; }

        partial void createNotificationsManager();

        partial void createExtensionManager();

        partial void showFirstWindow();

        partial void startListeningToOtherInstances();

        partial void handleStartCommandLine();

        partial void startClientUpdates();

        partial void startRemoteConfigurations();

        partial void startPromoLayer();

        partial void startTouchControlWindows();

        partial void startStoreApiService();

        /// <summary>
        /// Applies the start's command line to the client's flags (LoginSession) and to the
        /// application center's own (SimulateCrashOnStartup), which is there from now on; the start
        /// calls it before the business layer is initialised.
        /// </summary>
        public static void ApplyCommandLine(string[] i_Args)
        {
            s_Instance = s_Instance ?? new AppCenter();
            applyCommandLine(i_Args);
        }

        static partial void applyCommandLine(string[] i_Args);

        /// <summary>
        /// Starts the browser engine (CEF) with the client's browser application; the start calls
        /// it once, after the logger. A failure is thrown as a CEFInitException.
        /// </summary>
        public static void InitializeBrowser()
        {
            initializeBrowser();
        }

        static partial void initializeBrowser();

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
