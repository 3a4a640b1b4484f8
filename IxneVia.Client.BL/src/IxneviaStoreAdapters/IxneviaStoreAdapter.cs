/*
 * Drives opening of the appstore extension. ShowStore checks whether the overlay is in the
 * foreground and either shows the store at once or first asks the user to switch to desktop.
 * Showing launches the extension if it is not running and then raises ShowStoreRequested. If no
 * handler is attached yet, the request is parked in _navigationArgs; the store can fetch it with
 * GetNavigationParams and clear it with DeleteNavigationParams. Initialize hooks game start and
 * end so subscribers learn when a game begins or ends, and initExtensionsService must be called
 * before any show request or those requests do nothing.
 */
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.Client.BL.Framework.Logging;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.CommonUtils.GAuditing;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using System;
using System.Threading.Tasks;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Service;
using Ixnevia.Extensions;

namespace IxneVia.Client.BL.IxneviaStoreAdapters
{
    public class IxneviaStoreAdapter
    {
        /// <summary>
        /// Key passed to the extensions service both to look up the store extension and to launch
        /// it.
        /// </summary>
        private const string AppstoreAppId = "ojgnfnbjckbpfaciphphehonokbggjhpnnoafack";

        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        /// <summary>
        /// Stays null until initExtensionsService is called, and ShowStoreInternal returns early
        /// while it is null.
        /// </summary>
        private IExtensionsService _extensionsService;
        public void initExtensionsService(IExtensionsService extensionsService)
        {
            _extensionsService = extensionsService;
        }

        /// <summary>
        /// Holds the latest show request raised while no ShowStoreRequested handler was attached; a
        /// later one overwrites it, and only DeleteNavigationParams clears it.
        /// </summary>
        private ShowStoreEventArgs _navigationArgs;

        public EventHandler ShouldCloseStoreUponGameExecution;
        /// <summary>
        /// Subscribes to the session's process and game managers; calling this twice would attach
        /// each handler twice, so every game start would raise the store events twice.
        /// </summary>
        internal void Initialize()
        {
            LoginSession.Instance.ProcessManager.DecideUnknownProcess +=
                ProcessManager_DecideUnknownProcess;
            LoginSession.Instance.ProcessManager.ProcessStateChanged += ProcessManager_ProcessStateChanged;
            LoginSession.Instance.GamesManager.GameExecuted += GamesManager_GameExecuted;
            LoginSession.Instance.GamesManager.GameTerminated += GamesManager_GameTerminated;
        }

        public bool HasStoreCrashed { get; set; }

        /// <summary>
        /// The close request is raised before the enter-game event, so subscribers can close the
        /// store before they get the game's data; that data is null if the games manager reports no
        /// current game.
        /// </summary>
        private void GamesManager_GameExecuted(GameInfo i_GameInfo)
        {
            OnShouldCloseStoreUponGameExecution();
            OnStoreEnterGame?.Invoke(this, new StoreEnterGameEventArgs(GetRunningGameData()));
        }

        private void GamesManager_GameTerminated(GameInfo i_GameInfo)
        {
            OnStoreLeaveGame?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The game now being played, with its size on screen; null when no game runs.
        /// </summary>
        public static RunningGameData GetRunningGameData()
        {
            GameInfo game = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame();
            if (game == null)
            {
                return null;
            }
            // The (int) casts truncate toward zero if the logical sizes are floating-point, e.g. a
            // width of 1919.6 becomes 1919.
            var resolutionManager = LoginSession.Instance.WindowsManagerBL.ResolutionManager;
            return new RunningGameData
            {
                id = game.NativeID,
                width = (int)resolutionManager.GameLogicalWidth,
                height = (int)resolutionManager.GameLogicalHeight
            };
        }

        private void OnShouldCloseStoreUponGameExecution()
        {
            if (ShouldCloseStoreUponGameExecution == null) return;
            ShouldCloseStoreUponGameExecution(this, new EventArgs());
        }

        /// <summary>
        /// Answers every unknown process with NoUsage, so this adapter never claims a process.
        /// </summary>
        private eProcessUsageValue ProcessManager_DecideUnknownProcess(
            OWProcessInfo processInfo)
        {
            return eProcessUsageValue.NoUsage;
        }

        private void ProcessManager_ProcessStateChanged(OWProcessInfo i_ProcessInfo,
            eProcessStateValue i_ProcessState)
        {
        }

        /// <summary>
        /// With a handler attached, the request goes straight to it with a null sender and nothing
        /// is stored; otherwise the arguments are kept for GetNavigationParams.
        /// </summary>
        public void FireShowStoreRequested(ShowStoreEventArgs args)
        {
            if (ShowStoreRequested != null)
                ShowStoreRequested(null, args);
            else
                _navigationArgs = args;
        }

        public void NotifyStoreVisibilityChanged(bool i_IsVisible, bool i_IsMinimized)
        {
        }

        /// <summary>
        /// All three steps share one try, so if the audit event throws, the counter and the stats
        /// save are skipped and only the error is logged.
        /// </summary>
        public static void ReportStoreOpened()
        {
            try
            {
                GAnalyticsAuditerHelper.AuditEvent("OpenedAppStore", null, eEventCategories.Store);
                LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.OpenedAppStoreV2, 1);
                SettingsBL.StaticStats.SaveAsync();
            }
            catch (Exception ex)
            {
                s_Logger.LogError("Error when reporting appstore launch: ", ex);
            }
        }

        /// <summary>
        /// The overlay model's InForeground flag picks the path: false shows the store at once,
        /// true opens a desktop-switch prompt whose confirm button shows it.
        /// </summary>
        public void ShowStore(string i_Origin = null, bool i_Restart = false, string i_CategoryName = null, string i_SectionName = null)
        {
            if (!LoginSession.Instance.OverlayService.Model.InForeground)
                ShowStoreInternal(i_Origin, i_Restart, i_CategoryName, i_SectionName);
            else
                PromptToShowStoreWhileInGame(i_Origin, i_Restart, i_CategoryName, i_SectionName);
        }

        private void ShowStoreInternal(string i_Origin, bool i_Restart, string i_CategoryName, string i_SectionName)
        {

            // Without an extensions service the request is dropped without logging, so
            // initExtensionsService must run first.
            if (_extensionsService == null)
                return;
            
            ShowStoreEventArgs launchParams = new ShowStoreEventArgs
            {
                Origin = i_Origin,
                SectionName = i_SectionName,
                CategoryName = i_CategoryName
            };

            try
            {
                // An exception from the lookup or the launch is logged in the catch below, and the
                // show request is then not sent.
                var extension = _extensionsService.GetExtension(AppstoreAppId);
                bool alreadyRunning = extension.IsRunning;

                // A running store is not relaunched; the same flag tells WaitForAndSendShowRequest
                // whether to wait for start-up.
                if (!alreadyRunning)
                    _extensionsService.LaunchApp(AppstoreAppId, launchParams, false);
                
                WaitForAndSendShowRequest(alreadyRunning, launchParams, i_Restart);
            }
            catch (Exception ex)
            {
                s_Logger.LogError("Error when showing appstore: ", ex);
            }
        }

        /// <summary>
        /// Runs as async void, so ShowStoreInternal returns before the request fires, and no
        /// exception from here can reach its caller.
        /// </summary>
        private async void WaitForAndSendShowRequest(bool alreadyRunning, ShowStoreEventArgs launchParams, bool isRestart) 
        {
            try
            {
                if (!alreadyRunning)
                {
                    // A freshly launched store gets two seconds before the request is raised; if
                    // no handler is attached by then, FireShowStoreRequested parks the arguments
                    // instead.
                    await Task.Delay(2000);
                }

                FireShowStoreRequested(launchParams);

                // Restarts are not counted as store openings.
                if (!isRestart)
                    ReportStoreOpened();
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Only the left button acts: it calls ShowStoreInternal directly, skipping the foreground
        /// check in ShowStore. Cancel and the close button have no callback, and losing focus does
        /// not cancel the box.
        /// </summary>
        private void PromptToShowStoreWhileInGame(string i_Origin, bool i_Restart, string i_CategoryName, string i_SectionName)
        {
            MessageBoxWindowProperties wndOptions = new MessageBoxWindowProperties()
                                               {
                                                   MessageIconType = eMessegeBoxIcon.Question,
                                                   WindowTitle = string.Empty,
                                                   MessageTitleText =
                                                       "Ixnevia Appstore can only be opened on desktop",
                                                   MessageBodyText =
                                                       "Switch to desktop and open the Appstore?",
                                                   ShowMessageBodyText = true,
                                                   ShowMessageTitle = true,
                                                   ShowButtonLeft = true,
                                                   ShowButtonRight = true,
                                                   CloseWindowOnLeftButtonClicked = true,
                                                   CloseWindowOnRightButtonClicked = true,
                                                   ButtonLeftText = "Switch to desktop",
                                                   ButtonRightText = "Cancel",
                                                   CallbackCloseButtonClicked = null,
                                                   CallbackRightButtonClicked = null,
                                                   LostFocusCancelsMessagebox = false,
                                                   CallbackLeftButtonClicked =
                                                       res =>
                                                       ShowStoreInternal(i_Origin, i_Restart, i_CategoryName,
                                                                         i_SectionName)
                                               };

            LoginSession.Instance.WindowsManagerBL.DoOpenNotificationWindow(wndOptions,
                                                                            eLegacyWindowID.AppStoreNotificationWindow.
                                                                                ToString());
        }

        public void OpenStoreLoginPage()
        {
            OpenStoreSectionPage("login");
        }

        public void OpenStoreSignupPage()
        {
            OpenStoreSectionPage("signup");
        }

        public void OpenStoreChangePasswordPage()
        {
            OpenStoreSectionPage("change-password");
        }

        /// <summary>
        /// Every section page uses origin "url" and no restart; e.g. OpenStoreLoginPage gives
        /// Origin "url", SectionName "login" and CategoryName null.
        /// </summary>
        public void OpenStoreSectionPage(string section, string category = null)
        {
            ShowStore("url", false, category, section);
        }

        /// <summary>
        /// The app id goes in the category slot with section "app"; e.g. id "abc" gives
        /// CategoryName "abc" and SectionName "app". A null or empty id throws
        /// ArgumentNullException before anything is shown.
        /// </summary>
        public void OpenStoreOneAppPage(string i_appId, string origin = null)
        {
            if (string.IsNullOrEmpty(i_appId))
            {
                throw new ArgumentNullException("i_appId");
            }
            ShowStore(origin, false, i_appId, "app");
        }


        public ShowStoreEventArgs GetNavigationParams()
        {
            return _navigationArgs;
        }

        public EventHandler HideStoreRequested;

        public EventHandler MinimizeStoreRequested;

        /// <summary>
        /// Handlers receive a null sender; see FireShowStoreRequested.
        /// </summary>
        public EventHandler<ShowStoreEventArgs> ShowStoreRequested;

        public EventHandler<StoreEnterGameEventArgs> OnStoreEnterGame;

        public EventHandler OnStoreLeaveGame;

        public EventHandler StoreRestarting;

        public void DeleteNavigationParams()
        {
            _navigationArgs = null;
        }

        /// <summary>
        /// Clears the crash flag that callers set through HasStoreCrashed.
        /// </summary>
        public void NotifyStoreIsReady()
        {
            HasStoreCrashed = false;
        }
    }
}
