using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.BL.Actions;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.BL
{
    /// <summary>
    /// The business-logic session: the flags read from the command line, and the one instance
    /// that creates and holds every BL manager and service, signals the stages of start-up and
    /// runs the shutdown. The chat and overlay services are created in LoginSession.Chat.cs, the
    /// social and framework services in LoginSession.Social.cs.
    /// </summary>
    public partial class LoginSession
    {
        #region Command line

        /// <summary>
        /// The app to launch from "-launchapp" and where the launch came from ("-from-desktop",
        /// "-from-startmenu").
        /// </summary>
        public class CMLaunchAppData
        {
            public string appId;
            public string origin;
        }

        public static bool CommandLineArgumentOverlayDisabled { get; set; }
        public static bool CommandLineArgumentSkipMandatoryUpdate { get; set; }
        public static bool CommandLineArgumentStartSilent { get; set; }
        public static bool CommandLineArgumentBetaMan { get; set; }
        public static bool CommandLineArgumentBetaMan2 { get; set; }
        public static bool CommandLineArgumentBetaMan2DisableAutoUpdate { get; set; }
        public static bool CommandLineArgumentForceUpdate { get; set; }
        public static bool CommandLineArgumentDisableBlackList { get; set; }
        public static bool CommandLineArgumentLaunchedFromInstaller { get; set; }
        public static bool CommandLineArgumentTestServerLogging { get; set; }
        public static bool CommandLineArgumentFirstRun { get; set; }
        public static bool CommandLineArgumentLocalizable { get; set; }
        public static bool CommandLineArgumentStartWhileGameIsRunning { get; set; }
        public static bool CommandLineArgumentTSOverlay { get; set; }
        public static bool CommandLineArgumentTestingPlatformEnabled { get; set; }
        public static bool CommandLineArgumentForceStartupError { get; set; }
        public static int CommandLineArgumentRestartAttemptCount { get; set; }
        public static string CommandLineArgumentSyncGameListPassword { get; set; }
        public static string CommandLineArgumentOverlayProcess { get; set; }
        public static string CommandLineArgumentInstallAddIn { get; set; }
        public static string CommandLineArgumentUninstallAddIn { get; set; }
        public static string CommandLineArgumentServerTesting { get; set; }
        public static string CommandLineArgumentLaunchGameId { get; set; }
        public static string CommandLineArgumentLaunchAppIdStorePage { get; set; }
        public static string CommandLineArgumentEnvironmentName { get; set; }
        public static string CommandLineArgumentCampaignToken { get; set; }
        public static string CommandLineArgumentAppChannel { get; set; }
        public static CMLaunchAppData CommandLineArgumentLaunchAppData { get; set; }

        /// <summary>Set when a command-line app launch was held back, so it can run later.</summary>
        public static bool CommandLineDidSkipLaunchApp { get; set; }

        /// <summary>Opens the settings app on its "post_update" tab after an update.</summary>
        public static bool LaunchSettingsAppPostUpdate { get; set; }

        /// <summary>The client's version; "-simulateversion" replaces it.</summary>
        public static string CurrentVersion { get; set; } = Ixnevia.Client.VersionNumber.VERSION_NUMBER;

        /// <summary>The current version without its last (build) part.</summary>
        public static string ShorterCurrentVersion
        {
            get
            {
                int lastDot = CurrentVersion.LastIndexOf('.');
                return lastDot < 0 ? CurrentVersion : CurrentVersion.Substring(0, lastDot);
            }
        }

        #endregion

        #region Screen

        public static double ScreenWidth => SystemParameters.VirtualScreenWidth;

        public static double ScreenHeight => SystemParameters.VirtualScreenHeight;

        #endregion

        #region Instance

        private static readonly Lazy<LoginSession> s_Instance = new Lazy<LoginSession>(() => new LoginSession());

        public static LoginSession Instance => s_Instance.Value;

        private readonly object m_StateLock = new object();
        private bool m_Initialized;

        private LoginSession()
        {
        }

        #endregion

        #region Managers

        public IActionsManager ActionsManager { get; private set; }

        public SettingsManager SettingsManager { get; private set; }

        /// <summary>
        /// Where the managers and services queue their work: the context of the thread that
        /// initialized the session (the UI thread in the client).
        /// </summary>
        internal ISynchronizationContext SyncContext { get; private set; }

        #endregion

        #region Start-up

        /// <summary>Raised once every manager and service has been created.</summary>
        public event EventHandler LoginSessionInitialized;

        /// <summary>Raised once the installed apps are known to the extension data manager.</summary>
        public event EventHandler OnExtensionDataManagerReady;

        /// <summary>Raised once the overlay service is up.</summary>
        public event EventHandler OnOverlayReady;

        /// <summary>Raised when the BL start-up has finished.</summary>
        public event EventHandler DoneBLInitialize;

        /// <summary>Raised instead of DoneBLInitialize when the BL start-up failed.</summary>
        public event EventHandler FailedBLInitialize;

        /// <summary>The error that failed the start-up, if it failed.</summary>
        public Exception InitializeError { get; private set; }

        /// <summary>
        /// Creates the managers and services and signals each stage of start-up. Runs once; a
        /// later call waits for it and does nothing. Returns false when the start-up failed.
        /// </summary>
        public bool Initialize()
        {
            lock (m_StateLock)
            {
                if (m_Initialized)
                {
                    return InitializeError == null;
                }
                m_Initialized = true;

                try
                {
                    CreateManagers();
                    LoginSessionInitialized?.Invoke(this, EventArgs.Empty);

                    StartManagers();
                }
                catch (Exception ex)
                {
                    InitializeError = ex;
                    FailedBLInitialize?.Invoke(this, EventArgs.Empty);
                    return false;
                }

                DoneBLInitialize?.Invoke(this, EventArgs.Empty);
                return true;
            }
        }

        /// <summary>
        /// Creates the managers of Managers/, then the social and framework services (the
        /// product's web service first), the account services on them, and last the chat and
        /// overlay services, which register with the account services.
        /// </summary>
        private void CreateManagers()
        {
            SyncContext = new SyncContextWrapper(SynchronizationContext.Current ?? new SynchronizationContext());
            SettingsManager = new SettingsManager();
            ActionsManager = new ActionsManager();
            CreateCoreServices();
            CreateGamesManager();
            CreateAchievementsManager();
            CreateSessionManagers();
            CreateExtensionManagers();
            CreateKeyBindingManager();
            CreateUpdatesManager();
            CreateAppsManager();
            CreateLoginServices();
            CreateSocialAndFrameworkServices();
            CreatePromotionsManager();
            CreateAccountServices();
            CreateChatAndOverlayServices();
            CreateTCManager();
            CreateProcessManager();
            CreateSkinsManager();
            CreateSystemAudioManager();
        }

        /// <summary>Sets going the managers that work in the background, once all exist.</summary>
        private void StartManagers()
        {
            WindowsManagerBL.InitWindowsManagerBL();
            StartGameList();
            StartExtensionManagers();
            ActiveUserManager.StartListening();
            // TeamSpeak in games follows the processes, the games and the overlay, which exist now;
            // its client API runs on WPF, so a machine without it starts without TeamSpeak in games.
            createOrLog(() => TeamSpeakService?.InitializeEventsAndControlDLL(), "TeamSpeak in games could not be started");
            OnExtensionDataManagerReady?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Creates the games manager, which later managers subscribe to (Managers/LoginSession.Games.cs).</summary>
        partial void CreateGamesManager();

        /// <summary>Loads the game list and starts its update from the server (Managers/LoginSession.Games.cs).</summary>
        partial void StartGameList();

        /// <summary>Creates the apps' achievements on the games manager (Managers/LoginSession.Achievements.cs).</summary>
        partial void CreateAchievementsManager();

        /// <summary>Creates the store's package data and the installed apps (Managers/LoginSession.Extensions.cs).</summary>
        partial void CreateExtensionManagers();

        /// <summary>Loads the installed apps and starts the package data updates (Managers/LoginSession.Extensions.cs).</summary>
        partial void StartExtensionManagers();

        /// <summary>Creates the client's self-update (Managers/LoginSession.Updates.cs).</summary>
        partial void CreateUpdatesManager();

        /// <summary>Creates the hot-key bindings (Managers/LoginSession.Hotkeys.cs).</summary>
        partial void CreateKeyBindingManager();

        /// <summary>Creates the managers of the whole session (Managers/LoginSession.Managers.cs).</summary>
        partial void CreateSessionManagers();

        /// <summary>Stops the managers of the whole session (Managers/LoginSession.Managers.cs).</summary>
        partial void ShutdownSessionManagers();

        /// <summary>Creates the app redemption and local apps list (Managers/LoginSession.Apps.cs).</summary>
        partial void CreateAppsManager();

        /// <summary>Creates the volume control once the overlay exists (Managers/LoginSession.Audio.cs).</summary>
        partial void CreateSystemAudioManager();

        /// <summary>Creates the login services (Managers/LoginSession.Login.cs).</summary>
        partial void CreateLoginServices();

        /// <summary>Creates the account services and the window requests (Managers/LoginSession.Accounts.cs).</summary>
        partial void CreateAccountServices();

        /// <summary>Creates the chat, voice and overlay services (LoginSession.Chat.cs).</summary>
        partial void CreateChatAndOverlayServices();

        /// <summary>
        /// Creates the relay of the overlay engine's processes, once the overlay service exists
        /// (Managers/LoginSession.Processes.cs).
        /// </summary>
        partial void CreateProcessManager();

        /// <summary>Creates the client's skin once the apps and the injected games are known (Managers/LoginSession.Skins.cs).</summary>
        partial void CreateSkinsManager();

        /// <summary>Creates the social-network and framework services (LoginSession.Social.cs).</summary>
        partial void CreateSocialAndFrameworkServices();

        /// <summary>Creates the promotions, on the web service (Managers/LoginSession.Promotions.cs).</summary>
        partial void CreatePromotionsManager();

        /// <summary>Creates the touch controls once the overlay and chat exist (Managers/LoginSession.TouchControl.cs).</summary>
        partial void CreateTCManager();

        /// <summary>Called by the overlay service once it is up.</summary>
        internal void NotifyOverlayReady()
        {
            OnOverlayReady?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region System parameters

        /// <summary>
        /// Server-tuned values. The client has no source for them, so each caller's default
        /// applies.
        /// </summary>
        public bool? GetSystemParam(eSystemParamTypeBool systemParam)
        {
            return null;
        }

        public bool GetSystemParam(eSystemParamTypeBool i_SystemParam, bool i_DefaultValue = false)
        {
            return GetSystemParam(i_SystemParam) ?? i_DefaultValue;
        }

        public int GetSystemParam(eSystemParamTypeInt i_SystemParam, int i_DefaultValue)
        {
            return i_DefaultValue;
        }

        public string GetSystemParam(eSystemParamTypeString i_SystemParam, string i_DefaultValue)
        {
            return i_DefaultValue;
        }

        /// <summary>The apps allowed the internal API, as the server tunes them; null: the caller's own list applies.</summary>
        public List<string> GetInternalWhitelist()
        {
            return null;
        }

        /// <summary>Records an exception that is handled but worth a report, with its category.</summary>
        public void AuditException(Exception i_Exception, eLogCategories i_Category, string i_Message)
        {
            LogHelper.GetLogger().LogErrorEx($"[{i_Category}] {i_Message}", i_Exception);
        }

        #endregion

        #region Shutdown

        /// <summary>Raised first when the shutdown starts; handlers finish their work here.</summary>
        public event EventHandler<IxneviaShutdownEventArgs> IxneviaShuttingDown;

        /// <summary>Raised last, once the managers have been shut down.</summary>
        public event EventHandler IxneviaShutsDown;

        public bool IsShuttingDown { get; private set; }

        public bool IsIxneviaShuttingDown => IsShuttingDown;

        /// <summary>
        /// Shuts the client's business logic down: tells the listeners, stops the managers, then
        /// raises IxneviaShutsDown, on which the host closes. Only the first call runs.
        /// </summary>
        public void InvokeIxneviaShutdown(bool alsoCloseStore = false, ShutdownReason shutdownReason = ShutdownReason.UserStore, bool shutdownSilent = false)
        {
            lock (m_StateLock)
            {
                if (IsShuttingDown)
                {
                    return;
                }
                IsShuttingDown = true;
            }
            IxneVia.Client.API.IxneviaAPI.IsIxneviaShuttingDown = true;

            IxneviaShuttingDown?.Invoke(this, new IxneviaShutdownEventArgs(alsoCloseStore, shutdownReason));
            ShutdownManagers();
            IxneviaShutsDown?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Creates a manager that a machine may lack the libraries for (WPF, the Windows audio API):
        /// the creation runs in the lambda's own method, so a type that cannot load is caught and
        /// logged here and the session starts without that manager.
        /// </summary>
        private static void createOrLog(Action i_Create, string i_Failure)
        {
            try
            {
                i_Create();
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().LogErrorEx(i_Failure, ex);
            }
        }

        private void ShutdownManagers()
        {
            ShutdownSessionManagers();
        }

        #endregion
    }
}
