/*
 * Moves promotion messages from the promotions manager through download, badge and display stages,
 * and decides when one may appear in a view area. On start-up or when the message set changes,
 * entries are rebuilt in a dictionary keyed by message Id, and ProcessMessage fetches add-on info
 * and pre-cache files until each message becomes ReadyForDisplay or
 * ReadyForDisplayWithBubbliconPendingDisplay. A one-shot DispatcherTimer, restarted by
 * PromotionsWithBubbliconScan, later lights a dock-button badge for one pending message and moves
 * it on to ReadyForDisplay. View areas then call PromoViewAreaReady to take the best ready
 * message, and report the end through NotifyMessageInteracted or
 * NotifyTargetViewAreaClosedWithoutInteraction. Counters and timestamps kept in SettingsBL,
 * together with system parameters, gate how often any of this happens.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.API;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.Core.Actions;
using IxneVia.Client.Core.Data;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.MarketPlaceLegacy;
using IxneVia.Client.Core.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Threading;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.Games;

namespace IxneVia.Client.Core.ViewModels
{
    public class PromoLayerManager
    {
        //events names
        public const string k_CloseMessageTriggerName = "Close";
        public const string k_MessageClickTriggerName = "Click";

        /// <summary>
        /// Default for the PromoLayer_MessagesIntervalInHours parameter: 168 hours is 7 days
        /// between handled messages.
        /// </summary>
        public const int k_DefaultMessagesIntervalInHours = 168;
        /// <summary>
        /// Default number of sessions that must pass before a message, used by
        /// MinimalAmountOfSessionsPAssed.
        /// </summary>
        public const int k_PromoLayerMessageEachXSessionDefault = 2;
        /// <summary>
        /// Default minimum games played before the "WindowPromotions" window may show a promo, used
        /// by DidMinimumGamesPlayed.
        /// </summary>
        public const int k_PromoLayerWindowEachXGamesDefault = 2;

 		/// <summary>
 		/// Default delay in seconds before the bubblicon scan that follows a game starting or
 		/// ending.
 		/// </summary>
 		public const int k_PromoLayerMessageAfterGameTerminationInSecondDefault = 5;
		/// <summary>
		/// Subfolder of the application data folder that holds the downloaded pre-cache files.
		/// </summary>
		public const string k_FilesCacheDir = "PromoCache";

 		private static ILogger s_Logger = LogHelper.GetLogger(false);

        /// <summary>
        /// One-shot timer: the Tick handler stops it first, and PromotionsWithBubbliconScan
        /// restarts it, so several quick calls collapse into a single tick after the last delay
        /// asked for.
        /// </summary>
        private DispatcherTimer m_DisplayBubbliconTimer;
        private DownloadableCache m_HeavyFileCache;
        /// <summary>
        /// Synchronization context of the thread that built this object, used to post cache
        /// callbacks back to that thread.
        /// </summary>
        private System.Threading.SynchronizationContext i_SyncContext;
        /// <summary>
        /// Messages keyed by PromotionsMessage.Id; each entry pairs the message view model with the
        /// view area showing it, if any.
        /// </summary>
        private Dictionary<string, PromoLayerManagerMessageData> m_ManagerMessagesData;

        public PromoLayerManager()
        {
            // Must be captured here, so the object has to be constructed on the thread whose
            // context should receive cache callbacks.
            i_SyncContext = System.Threading.SynchronizationContext.Current;

            m_HeavyFileCache =
                new DownloadableCache(
                    System.IO.Path.Combine(SettingsManager.IxneviaAppDataFolder, k_FilesCacheDir),
                    CacheFlags.SecondsMin);
            // Every cache result action is posted through the captured context instead of running
            // on the calling thread, so the ready and error handlers below touch the dictionary
            // and view models on that thread.
            m_HeavyFileCache.OnResultThread =
                  delegate(CacheActionDelegate action)
                  {
                      i_SyncContext.Post(
                        delegate(object obj)
                        {
                            ((CacheActionDelegate)obj)();
                        },
                         action);
                  };

            m_HeavyFileCache.CacheFileReady += new CacheFileReadyDelegate(m_HeavyFileCache_CacheFileReady);
            m_HeavyFileCache.CacheFileError += new CacheFileErrorDelegate(m_HeavyFileCache_CacheFileError);
            m_HeavyFileCache.CacheException += new CacheExceptionDelegate(m_HeavyFileCache_CacheException);

            m_DisplayBubbliconTimer = new DispatcherTimer();
            m_DisplayBubbliconTimer.Tick += new EventHandler(m_DisplayBubbliconTimer_Tick);

            m_ManagerMessagesData = new Dictionary<string, PromoLayerManagerMessageData>();

            PromotionsManager.MessagesChanged += new EventHandler(PromotionsManager_MessagesChanged);
            // The overlay-disabled flag is dropped; only the game info is passed on.
            GamesManager.AnyGameIsPlaying += (i_GameInfo, i_OverlayDisabled) => GamesManager_AnyGameIsPlaying(i_GameInfo);
            GamesManager.AnyGameTerminated += new Action<GameInfo>(GamesManager_AnyGameTerminated);
        }

        void m_HeavyFileCache_CacheException(string i_Message, Exception i_Exception)
        {
        }

        void m_HeavyFileCache_CacheFileError(string i_Id, Exception i_Exception, object i_State)
        {
            // The state is the pair built in DownloadPreCachedFile. The file is marked Failed so
            // that downloadMessagePrecache skips it, and ProcessMessage then stops at the
            // failed-file check without changing status.
            KeyValuePair<PreCacheFileInfo, PromoLayerMessageViewModel> state = (KeyValuePair<PreCacheFileInfo, PromoLayerMessageViewModel>)i_State;
            state.Key.Failed = true;
            ProcessMessage(state.Value);
        }

        void m_HeavyFileCache_CacheFileReady(string i_Id, string i_FullPath, object i_State)
        {
            // A finished download re-enters ProcessMessage, which checks the files again and
            // either starts the next missing download or moves the message to a ready status.
            KeyValuePair<PreCacheFileInfo, PromoLayerMessageViewModel> state = (KeyValuePair<PreCacheFileInfo, PromoLayerMessageViewModel>)i_State;
            ProcessMessage(state.Value);
        }

        private void m_DisplayBubbliconTimer_Tick(object sender, EventArgs e)
        {
            // Stopping makes each scan fire once. Every early return below therefore waits for the
            // next PromotionsWithBubbliconScan call before the checks run again.
            m_DisplayBubbliconTimer.Stop();

            if (HasEnoughTimePassedSinceLastMessageHandled == false)
            {
                return;
            }

            if (DidFinishGuidanceLayer == false)
            {
                return;
            }

            // Only one message is lit at a time: while any message is already ReadyForDisplay and
            // waiting for a view area, no new badge is shown.
            if (m_ManagerMessagesData.Values.Any(x => x.MessageVM.Status == ePromoLayerMessageStatus.ReadyForDisplay))
            {
                return;
            }


            if (MinimalAmountOfSessionsPAssed == false)
            {
                return;
            }

            // The trigger is chosen by whether a game is running right now; messages that list it
            // in any DisplayInfo's UnAllowedDisplayTriggers are passed over.
            ePromoLayerDisplayTriggerType currentDisplayTrigger = ePromoLayerDisplayTriggerType.Const_WhenNoGameIsPlaying;
            if (LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame() != null)
            {
                currentDisplayTrigger = ePromoLayerDisplayTriggerType.Const_WhenGameIsPlaying;
            }

            
            PromoLayerManagerMessageData messageMangerData = null;
            // Candidates are taken in ascending Priority order, so a message with Priority 1 is
            // tried before one with Priority 3, and the first one the current trigger allows wins.
            foreach (var messageData in m_ManagerMessagesData.Values.Where(y => y.MessageVM.Status == ePromoLayerMessageStatus.ReadyForDisplayWithBubbliconPendingDisplay).OrderBy(y => y.MessageVM.Message.Priority))
            {
                if (messageData.MessageVM.Message.DisplayInfo.Any(x => x.UnAllowedDisplayTriggers.Contains(currentDisplayTrigger) == true) == false)
                {
                    messageMangerData = messageData;
                    break;
                }
            }

            if (messageMangerData != null)
            {
                // Only the first DisplayInfo with a target button is used. If the window it names
                // is already visible, or none exists, the message stays pending and is tried again
                // on a later scan.
                PromotionsMessageDisplayInfo displayInfo = messageMangerData.MessageVM.Message.DisplayInfo.FirstOrDefault(x => string.IsNullOrEmpty(x.TargetButtonNameForBublicon) == false);
                if (displayInfo != null && 
                    CommonWindowsManager.IsWindowVisibleByName(displayInfo.TargetWindowName) == false)
                {
                    // For example, a target button named "Store" gives the badge service name
                    // "Promo_Store"; checkDisplayPromo builds the same name to reset the badge.
                    string serviceName = "Promo_" + displayInfo.TargetButtonNameForBublicon;
                    // Registration and dock-button association happen on the first use only; later
                    // scans for the same button just set the value.
                    bool isServiceRegistered = ApplicationDataManager.Instance.ApplicationModel.BubbliconsManager.IsServiceRegistered(serviceName);
                    if (isServiceRegistered == false)
                    {
                        ApplicationDataManager.Instance.ApplicationModel.BubbliconsManager.RegisterService(serviceName, eBubbliconGroups.PromoDockButtonsBubblicons);
                    }

                    DockButtonsManager dockbuttonsManger = ApplicationDataManager.Instance.ApplicationModel.DockButtonsManager;
                    bool isAssociated = dockbuttonsManger.IsDockButtonAssociatedWithBubbliconService(displayInfo.TargetButtonNameForBublicon);
                    if (isAssociated == false) 
                    {
                        dockbuttonsManger.AssociateDockButtonWithBubbliconService(displayInfo.TargetButtonNameForBublicon, serviceName);
                    }

                    // A value of 1 lights the badge; checkDisplayPromo sets it back to 0 when the
                    // message is displayed.
                    ApplicationDataManager.Instance.ApplicationModel.BubbliconsManager.SetValue(serviceName, 1);
                    PromotionsManager.NotifyMessageBubbliconShowen(messageMangerData.MessageVM.Message);

                    // After the badge is shown, the message joins the ReadyForDisplay pool that
                    // checkDisplayPromo takes from.
                    messageMangerData.MessageVM.Status = ePromoLayerMessageStatus.ReadyForDisplay;
                }
            }
        }

        private void GamesManager_AnyGameTerminated(GameInfo obj)
        {
            // Counts games since the last promotions-window promo; DidMinimumGamesPlayed compares
            // this counter with its threshold.
            SettingsBL.StaticGeneral.PromoLayer_GamesPlayedSeensLastWindowPromo.Value++;
            SettingsBL.StaticGeneral.SaveAsync();
            int promoLayerMessageAfterGameTerminationInSecond = LoginSession.Instance.GetSystemParam(eSystemParamTypeInt.PromoLayer_PromoLayerMessageAfterGameTerminationInSecond, k_PromoLayerMessageAfterGameTerminationInSecondDefault);
            // Delays the scan by the configured seconds (5 by default), so the badge check runs
            // after the game-end state has settled.
            PromotionsWithBubbliconScan(promoLayerMessageAfterGameTerminationInSecond);
			
            ApplicationDataManager.Instance.ApplicationModel.ViewModelsManager.WindowPromotionVM.CanShow();
        }

        private void GamesManager_AnyGameIsPlaying(GameInfo obj)
        {
            int promoLayerMessageAfterGameTerminationInSecond = LoginSession.Instance.GetSystemParam(eSystemParamTypeInt.PromoLayer_PromoLayerMessageAfterGameTerminationInSecond, k_PromoLayerMessageAfterGameTerminationInSecondDefault);
            PromotionsWithBubbliconScan(promoLayerMessageAfterGameTerminationInSecond);
        }

        public void Initialize()
        {
            // The list is rebuilt before the scan, so the tick sees the new statuses; a delay of 0
            // asks for the tick as soon as the dispatcher allows.
            handlePromotionsManagerMessages();
            PromotionsWithBubbliconScan(0);
        }

        //called when LoginSession.Instance.PromotionsManager messages changed
        private void PromotionsManager_MessagesChanged(object sender, EventArgs e)
        {
            handlePromotionsManagerMessages();
            PromotionsWithBubbliconScan(0);
        }

        /// <summary>
        /// Rebuilds the dictionary from the promotions manager. Every old entry except a Displayed
        /// one is marked Closed, which also makes pending add-on callbacks ignore it. The displayed
        /// entry is put back under its Id, so AddPromotionMessage returns null for it and it is not
        /// processed again.
        /// </summary>
        private void handlePromotionsManagerMessages()
        {
            PromoLayerManagerMessageData messageToKeepCurrentlyDisplayed = null;
            foreach (PromoLayerManagerMessageData messageData in m_ManagerMessagesData.Values)
            {
                // we are going to spare the message currently displayed to prevent him clear disappearence
                if (messageData.MessageVM.Status == ePromoLayerMessageStatus.Displayed)
                {
                    messageToKeepCurrentlyDisplayed = messageData;
                }
                else
                {
                    messageData.MessageVM.Status = ePromoLayerMessageStatus.Closed;
                }
            }

            m_ManagerMessagesData.Clear();
            // saving the message currently displayed
            if (messageToKeepCurrentlyDisplayed != null)
            {
                m_ManagerMessagesData.Add(messageToKeepCurrentlyDisplayed.MessageVM.Message.Id, 
                    messageToKeepCurrentlyDisplayed);
            }

            // Each new message goes through ProcessMessage at once; messages that need downloads
            // finish later through the cache or add-on callbacks.
            PromotionsMessage[] promoLayerMessages = PromotionsManager.GetMessages();
            foreach (PromotionsMessage message in promoLayerMessages)
            {
                PromoLayerMessageViewModel messageVM = AddPromotionMessage(message);
                if (messageVM != null)
                {
                    ProcessMessage(messageVM);
                }
            }
        }

        /// <summary>
        /// Returns null when the Id is already present, so an id repeated in the manager's list, or
        /// the kept displayed message, yields no second entry.
        /// </summary>
        internal PromoLayerMessageViewModel AddPromotionMessage(PromotionsMessage message)
        {
            if (m_ManagerMessagesData.ContainsKey(message.Id))
            {
                return null;
            }

            PromoLayerMessageViewModel messageVM = new PromoLayerMessageViewModel(message);
            s_Logger.LogInfo("Creating new PromoLayerManagerMessageData");
            m_ManagerMessagesData.Add(message.Id, new PromoLayerManagerMessageData(messageVM));

            return messageVM;
        }

 		/// <summary>
 		/// Runs again after each asynchronous step (add-on info, each file download, each download
 		/// error) until every pre-cache file is present, then picks a ready status and schedules a
 		/// scan. The order matters: add-on info first, then files, then the failed-file check.
 		/// </summary>
 		internal void ProcessMessage(PromoLayerMessageViewModel i_MessageVM)
        {
            s_Logger.LogInfo("Processing PromoLayerManagerMessageData");
            if (i_MessageVM.ActionRelatedInfo_AddOnViewModel == null)
            {
                // An install-app message first needs the add-on view model for its AppId.
                // Processing resumes in messageRelatedDockButtonElementsReady, and from then on
                // the view model is non-null, so this branch is skipped. If the AppId is missing
                // or empty, the message goes straight on to file pre-caching.
                if (i_MessageVM.Message.ActionInfo.Any(act => act.Action == ePromotionsMessageActionKind.InstallApp) == true)
                {
                    // Only the first InstallApp action is used to fetch app info.
                    PromotionsMessageActionInfo dockButtonActionInfo = i_MessageVM.Message.ActionInfo.Where(act => act.Action == ePromotionsMessageActionKind.InstallApp).ToArray()[0];
                    string  appId = dockButtonActionInfo.ReadStringParameter("AppId", "");
                    if (string.IsNullOrEmpty(appId) == false) 
                    {
                        s_Logger.LogInfo("Processing PromoLayerManagerMessageData: download app install info");
                        i_MessageVM.Status = ePromoLayerMessageStatus.PendingPreCache;
                        // The message view model is passed as state so that the callback can find
                        // it again; only the add-on view model and failure flag are forwarded.
                        WindowMarketplaceViewModel.CreateAddOnViewModelForDockInstallationAsync(appId, (i_AddOnVM, i_State, i_Failed, i_Data) => messageRelatedDockButtonElementsReady(i_AddOnVM, i_State, i_Failed), i_MessageVM, null);
                        return ;
                    }
                }
            }
            // Returns false while a download is in flight; the cache callbacks call ProcessMessage
            // again once it ends.
            if (downloadMessagePrecache(i_MessageVM) == false)
            {
                return;
            }

            // A message with any failed file stops here and keeps its current status, so it never
            // becomes displayable.
            if (i_MessageVM.Message.DisplayInfo.Any(x => x.PreCacheFiles.Any(y => y.Failed == true)) == true)
            {
                return;
            }

            // Messages aimed at a dock button wait for the bubblicon tick to light the badge
            // before being shown; the others can be shown straight away.
            if (i_MessageVM.Message.DisplayInfo.Any(dis => string.IsNullOrEmpty(dis.TargetButtonNameForBublicon) == false))
            {
                s_Logger.LogInfo("Processing PromoLayerManagerMessageData: Switching to ready for bubblicon");
                i_MessageVM.Status = ePromoLayerMessageStatus.ReadyForDisplayWithBubbliconPendingDisplay;
            }
            else
            {
                s_Logger.LogInfo("Processing PromoLayerManagerMessageData: Switching to ready to display");
                i_MessageVM.Status = ePromoLayerMessageStatus.ReadyForDisplay;
            }

            // A 1-second delay; several messages becoming ready in a row restart the timer and
            // lead to one tick.
            PromotionsWithBubbliconScan(1);
        }

        /// <summary>
        /// Checks pre-cache files across all display infos in order and starts at most one download
        /// per call, returning false as soon as it does. With three missing files, for example,
        /// this runs four times: three downloads, then true.
        /// </summary>
        private bool downloadMessagePrecache(PromoLayerMessageViewModel i_MessageVM)
        {
            foreach (PromotionsMessageDisplayInfo displayInfo in i_MessageVM.Message.DisplayInfo)
            {
             
                // Files already marked Failed are skipped, which stops the error handler and this
                // loop from retrying the same file endlessly.
                foreach (PreCacheFileInfo preCacheFileInfo in displayInfo.PreCacheFiles.Where(x=> x.Failed == false))
                {

                    SingleFileInfo singleFileInfo = new SingleFileInfo();
                    // The out value is replaced by the cache; the new instance above is only an
                    // initial value.
                    if (m_HeavyFileCache.FileExists(preCacheFileInfo.Id, out singleFileInfo, true) == false)
                    {
                        // Try to re-download
                        DownloadPreCachedFile(preCacheFileInfo, i_MessageVM);
                        return false;
                    }
                    else
                    {
                        if (singleFileInfo.MD5.Equals("00000000000000000000000000000000") &&
                            singleFileInfo.MD5.Equals(preCacheFileInfo.MD5, StringComparison.InvariantCultureIgnoreCase) == false)
                        {
                            // Delete, and download
                            m_HeavyFileCache.DeleteFile(preCacheFileInfo.Id);
                            DownloadPreCachedFile(preCacheFileInfo, i_MessageVM);
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        private void DownloadPreCachedFile(PreCacheFileInfo preCacheFileInfo, PromoLayerMessageViewModel messageVM)
        {
            string localFile;
            // The id and MD5 identify the file in the cache; the pair passed as state comes back
            // in the ready or error handler, and actualDownload is the routine the cache calls to
            // fetch the bytes.
            m_HeavyFileCache.GetFile(
                preCacheFileInfo.Id,
                preCacheFileInfo.MD5,
                out localFile,
                new KeyValuePair<PreCacheFileInfo, PromoLayerMessageViewModel>(preCacheFileInfo, messageVM),
                actualDownload);
        }

        /// <summary>
        /// Downloads the file synchronously from the pre-cache entry's Url into the path the cache
        /// chose; a thrown exception is left to the cache.
        /// </summary>
        private void actualDownload(string i_Id, string i_FullPath, object i_State)
        {
            KeyValuePair<PreCacheFileInfo, PromoLayerMessageViewModel> state = (KeyValuePair<PreCacheFileInfo, PromoLayerMessageViewModel>)i_State;
            using (WebClient webClient = new WebClient())
            {
                webClient.DownloadFile(state.Key.Url, i_FullPath);
            }
        }

        /// <summary>
        /// Completion callback for the add-on lookup started in ProcessMessage. A failed lookup, or
        /// one for a message closed meanwhile, is dropped, so that message stays PendingPreCache.
        /// </summary>
        private void messageRelatedDockButtonElementsReady(AddOnViewModel i_AddOnViewModel, object i_State, bool i_Failed = false)
        {
            PromoLayerMessageViewModel messageViewModel = i_State as PromoLayerMessageViewModel;
            if (messageViewModel != null && messageViewModel.Status != ePromoLayerMessageStatus.Closed && !i_Failed) 
            {
                // With the add-on view model set, the next ProcessMessage skips the lookup and
                // goes on to the file checks.
                m_ManagerMessagesData[messageViewModel.Message.Id].MessageVM.ActionRelatedInfo_AddOnViewModel = i_AddOnViewModel;
                ProcessMessage(messageViewModel);
            }
        }

        public PromotionsManager PromotionsManager
        {
            get
            {
                return LoginSession.Instance.PromotionsManager;
            }
        }

        public GamesManager GamesManager
        {
            get
            {
                return LoginSession.Instance.GamesManager;
            }
        }


        /// <summary>
        /// Called by a view area that can show a message. Both message counters are reset only when
        /// a message is actually handed out, and SaveSync also writes the handling time that
        /// checkDisplayPromo just set.
        /// </summary>
        public PromoLayerMessageViewModel PromoViewAreaReady(ePromoLayerViewTargetType i_TargetViewType, string i_WindowName, IPromoLayerViewAreaVM i_ViewAreaVM)
        {
            PromoLayerMessageViewModel ret = null;
         
            bool shouldCheckMessageDisplay = decideIfShouldCheckDisplayPromo(i_WindowName);
            if (shouldCheckMessageDisplay == true)
            {
                ret = checkDisplayPromo(i_TargetViewType, i_WindowName, i_ViewAreaVM);
            }

            if (ret != null)
            {
                SettingsBL.StaticGeneral.PromoLayer_SessionsSinceLastPromoLayer.Value = 0;
                SettingsBL.StaticGeneral.PromoLayer_WindowsOpeningSeensLastPromo.Value = 0;
                SettingsBL.StaticGeneral.SaveSync();
            }

            return ret;
        }

        private PromoLayerMessageViewModel checkDisplayPromo(ePromoLayerViewTargetType i_TargetViewType, string i_WindowName, IPromoLayerViewAreaVM i_ViewAreaVM)
        {
            PromoLayerMessageViewModel promoLayerMessageVM = null;

            IEnumerable<PromoLayerMessageViewModel> displayMessageList = null;

            // Takes ReadyForDisplay messages whose UniqueID is empty or not yet in the shown-ids
            // cache; messages without a UniqueID are never filtered out by it.
            displayMessageList = m_ManagerMessagesData.Values.Select(managerMsgData => managerMsgData.MessageVM).Where(
                delegate(PromoLayerMessageViewModel msgVM) { return msgVM.Status == ePromoLayerMessageStatus.ReadyForDisplay && 
                    (string.IsNullOrEmpty(msgVM.Message.UniqueID) ||
                    !SettingsBL.StaticCache.UniqueMessageIdsShowen.Value.Contains(msgVM.Message.UniqueID)); });

            displayMessageList = displayMessageList.Where(delegate(PromoLayerMessageViewModel messageVM)
                {
                    return messageVM.Message.DisplayInfo.Count(delegate(PromotionsMessageDisplayInfo info)
                    {
                        // A display info matches when the request is neither WindowBackground nor
                        // ToolTip and the info targets WindowDock, or the info targets the
                        // requested type, or the info is a ToolTip for this window. For example, a
                        // WindowBackground request matches a ToolTip info only when
                        // TargetWindowName equals i_WindowName.
                        return (!(i_TargetViewType == ePromoLayerViewTargetType.Const_WindowBackground || i_TargetViewType == ePromoLayerViewTargetType.Const_ToolTip || info.ViewTarget != ePromoLayerViewTargetType.Const_WindowDock) ||
                                (info.ViewTarget == i_TargetViewType ||
                                (info.ViewTarget == ePromoLayerViewTargetType.Const_ToolTip && info.TargetWindowName == i_WindowName)));
                    }) > 0;
                
                });

            if (displayMessageList.Count() > 0)
            {
                // The lowest Priority value wins.
                promoLayerMessageVM = displayMessageList.OrderBy(messageVM => messageVM.Message.Priority).ElementAt<PromoLayerMessageViewModel>(0);
                PromotionsMessageDisplayInfo[] allPromotdisplayMessages = promoLayerMessageVM.Message.DisplayInfo;
                // The same test as the filter picks the display info, so the first matching one
                // always exists for the chosen message.
                PromotionsMessageDisplayInfo targetDisplayInfo = allPromotdisplayMessages.Where(info =>
                {
                    return (!(i_TargetViewType == ePromoLayerViewTargetType.Const_WindowBackground || i_TargetViewType == ePromoLayerViewTargetType.Const_ToolTip || info.ViewTarget != ePromoLayerViewTargetType.Const_WindowDock) ||
                        (info.ViewTarget == i_TargetViewType ||
                        (info.ViewTarget == ePromoLayerViewTargetType.Const_ToolTip && info.TargetWindowName == i_WindowName)));
                }).ElementAt(0);

                promoLayerMessageVM.SelectedDisplayInfo = targetDisplayInfo;
                promoLayerMessageVM.Status = ePromoLayerMessageStatus.Displayed;
                // Storing the view area lets NotifyMessageInteracted and
                // NotifyTargetViewAreaClosedWithoutInteraction dismiss it later.
                m_ManagerMessagesData[promoLayerMessageVM.Message.Id].ViewAreaVM = i_ViewAreaVM;

                foreach (PromotionsMessageDisplayInfo displayInfo in promoLayerMessageVM.Message.DisplayInfo.Where(
                    x => string.IsNullOrEmpty(x.TargetButtonNameForBublicon) == false))
                {
                    // Clears the badge lit by the bubblicon tick, for every target button of the
                    // message.
                    string serviceName = "Promo_" + displayInfo.TargetButtonNameForBublicon;
                    ApplicationDataManager.Instance.ApplicationModel.BubbliconsManager.SetValue(serviceName, 0);
                }

                // Restarts the interval that HasEnoughTimePassedSinceLastMessageHandled measures,
                // so no new badge appears until it has run out.
                SettingsBL.StaticGeneral.PromoLayer_LastMessageHandlingTime.Value = DateTime.Now;
                s_Logger.LogInfo("TargetViewArea is set");
            }
            return promoLayerMessageVM;
        }

        /// <summary>
        /// Decides from the intrusive-ad level: Promotion always checks, Minimal needs enough
        /// sessions, Normal needs enough window openings, and any other level never checks. The
        /// "WindowPromotions" window also checks once enough games have been played, at any level.
        /// </summary>
        private bool decideIfShouldCheckDisplayPromo(string i_WindowName)
        {
            bool shouldCheckMessageDisplay = false;
            switch (IntrusiveAdsLevel)
            {
                case eIntrusiveAdLevel.Promotion:
                    {
                        shouldCheckMessageDisplay = true;
                        break;
                    }
                case eIntrusiveAdLevel.Minimal:
                    {
                        if (MinimalAmountOfSessionsPAssed)
                        {
                            shouldCheckMessageDisplay = true;
                        }
                        break;
                    }
                case eIntrusiveAdLevel.Normal:
                    {
                        if (DidOpenedEnoughWindows)
                        {
                            shouldCheckMessageDisplay = true;
                        }
                        break;
                    }
                default:
                    break;
            }

            if (i_WindowName == "WindowPromotions" && DidMinimumGamesPlayed)
            {
                shouldCheckMessageDisplay = true;
            }

            return shouldCheckMessageDisplay;
        }

        public bool HasEnoughTimePassedSinceLastMessageHandled
        {
            get
            {
                int promoLayerMessageEachXSession = LoginSession.Instance.GetSystemParam(eSystemParamTypeInt.PromoLayer_MessagesIntervalInHours, k_DefaultMessagesIntervalInHours);
                // The elapsed time must exceed the interval strictly: with the default 168 hours,
                // a message handled at noon allows another badge only after noon seven days later.
                return (DateTime.Now - (DateTime)SettingsBL.StaticGeneral.PromoLayer_LastMessageHandlingTime) > System.TimeSpan.FromHours(promoLayerMessageEachXSession);
            }
        }

        public eIntrusiveAdLevel IntrusiveAdsLevel
        {
            get
            {
                // Promotion is returned whenever the configured string cannot be parsed, so a bad
                // value gives the most permissive level.
                eIntrusiveAdLevel ret = eIntrusiveAdLevel.Promotion;
                string promoLayerGeneralOption = LoginSession.Instance.GetSystemParam(eSystemParamTypeString.PromoLayer_GeneralOption, "None");
                try
                {
                    ret = (eIntrusiveAdLevel)Enum.Parse(typeof(eIntrusiveAdLevel), promoLayerGeneralOption);
                }
                catch
                {

                }
                return ret;
            }
        }

        public int AdsFrequency
        {
            get
            {
                // With the fallback of 99999, the Normal level practically never passes
                // DidOpenedEnoughWindows unless the parameter is set.
                int promoLayerWindowEachXGames = LoginSession.Instance.GetSystemParam(eSystemParamTypeInt.PromoLayer_WindowFrequency, 99999);
                return promoLayerWindowEachXGames;
            }
        }

        public bool DidOpenedEnoughWindows
        {
            get
            {
                return SettingsBL.StaticGeneral.PromoLayer_WindowsOpeningSeensLastPromo.Value >= AdsFrequency;
            }
        }

        public bool DidFinishGuidanceLayer
        {
            get
            {
                return SettingsBL.StaticGuidanceLayer.GuidanceLayerHint_DockCustomize_Handled.Value;
            }
        }

        public bool DidMinimumGamesPlayed
        {
            get
            {
                int playerLayerWindowEachXGames = LoginSession.Instance.GetSystemParam(eSystemParamTypeInt.PromoLayer_MinimumGamesTOShowWindow, k_PromoLayerWindowEachXGamesDefault);
                if (SettingsBL.StaticGeneral.PromoLayer_GamesPlayedSeensLastWindowPromo.Value >= playerLayerWindowEachXGames)
                {
                    return true;
                }
                return false;
            }
        }

        public bool MinimalAmountOfSessionsPAssed
        {
            get
            {
                int promoLayerMessageEachXSession = LoginSession.Instance.GetSystemParam(eSystemParamTypeInt.PromoLayer_UserSessionsNumBeforePromo, k_PromoLayerMessageEachXSessionDefault);
                // A counter of -1 also passes. For example, with a threshold of 2, counts 2 and -1
                // pass and 1 does not; PromoViewAreaReady sets the count back to 0.
                if (SettingsBL.StaticGeneral.PromoLayer_SessionsSinceLastPromoLayer.Value >= promoLayerMessageEachXSession || 
                    SettingsBL.StaticGeneral.PromoLayer_SessionsSinceLastPromoLayer.Value == -1)
                {
                    return true;
                }

                return false;
            }
        }
        #region PromotionsWithBublicon

        /// <summary>
        /// Restarts the one-shot timer; a call made before the tick replaces the delay of the
        /// earlier one instead of adding a second tick.
        /// </summary>
        public void PromotionsWithBubbliconScan(int displayAfterSeconds)
        {
            m_DisplayBubbliconTimer.Stop();
            m_DisplayBubbliconTimer.Interval = System.TimeSpan.FromSeconds(displayAfterSeconds);
            m_DisplayBubbliconTimer.Start();
        }

        #endregion PromotionsWithBublicon

        /// <summary>
        /// Ends a displayed message after the user acted on it. The view area is dismissed and the
        /// entry removed before any actions run, and a scan is scheduled 5 seconds later for the
        /// next badge.
        /// </summary>
        public void NotifyMessageInteracted(PromoLayerMessageViewModel i_MessageVM, string i_Trigger, int i_IntervalSinceViewedSeconds, bool? i_PositiveInteraction)
        {
            PromotionsManager.NotifyMessageTrigger(i_MessageVM.Message, i_Trigger);
            try
            {
                // Throws when the entry is gone or has no view area; the catch audits it so that
                // the rest of the close-out still runs.
                m_ManagerMessagesData[i_MessageVM.Message.Id].ViewAreaVM.DismissPromoViewArea();
            }
            catch (Exception e)
            {
                LoginSession.Instance.AuditException(e, eLogCategories.PromoLayer, "Can't dismiss promo layer view area since it is null");
            }
            i_MessageVM.MessageDismissed();
            m_ManagerMessagesData.Remove(i_MessageVM.Message.Id);

            PromotionsManager.NotifyMessageClosed(i_MessageVM.Message);

            if (i_PositiveInteraction != null && i_PositiveInteraction.Value == true)
            {
                // Only actions whose Trigger equals the trigger passed in run, and only for a
                // positive interaction.
                PromotionsMessageActionInfo[] messageActionInfo = i_MessageVM.Message.ActionInfo.Where(act => act.Trigger == i_Trigger).ToArray();
                foreach (PromotionsMessageActionInfo actionInfo in messageActionInfo)
                {
                    // InstallApp runs only when the add-on view model is present, and the app is
                    // set to launch once installed.
                    if (actionInfo.Action == ePromotionsMessageActionKind.InstallApp && i_MessageVM.ActionRelatedInfo_AddOnViewModel != null)
                    {
                        // The add-on view model was filled during ProcessMessage for
                        // InstallApp messages with a valid AppId; one without an AppId has
                        // none and nothing to install.
                        i_MessageVM.ActionRelatedInfo_AddOnViewModel.LaunchAppAfterInstallation = true;
                        ApplicationDataManager.Instance.ApplicationModel.ViewModelsManager.MarketplaceVM.MarketplaceManager.InstallAddOn(i_MessageVM.ActionRelatedInfo_AddOnViewModel);
                    }
                    
                    if (actionInfo.Action == ePromotionsMessageActionKind.GoToAppstore)
                    {
                        string category = actionInfo.ReadStringParameter("Category", null);
                        string section = actionInfo.ReadStringParameter("Section", null);
                        LoginSession.Instance.IxneviaStoreAdapter.ShowStore("promo", false, category, section);
                    }

                    if (actionInfo.Action == ePromotionsMessageActionKind.BrowseToUrl)
                    {
                        string url = actionInfo.ReadStringParameter("Url", "http://www.vendor-home.example");

                        // For URLs with this prefix, the analytics JSON is read and a subid query
                        // is added when UsingChecker reads as true without regard to case; a parse
                        // error leaves the URL unchanged.
                        if (url.StartsWith("http://partner-ads.example") && !string.IsNullOrEmpty(SettingsBL.StaticBasic.AnalyticsParameters.Value))
                        {
                            try
                            {
                                JObject settingsJObject = (JObject)JsonConvert.DeserializeObject(SettingsBL.StaticBasic.AnalyticsParameters.Value);
                                object usingCheckerProperty = settingsJObject["UsingChecker"];
                                if (usingCheckerProperty != null && usingCheckerProperty.ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    url += "?subid=UsingChecker";
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        ActionBrowseToUri browseToUriAction = new ActionBrowseToUri()
                        {
                            OpenInDefaultOSBrowser = true,
                            URL = url
                        };
                        browseToUriAction.InvokeManual();
                    }
                }

            }

            // Null means neither outcome is reported; only the trigger and close notices above are
            // sent.
            if (i_PositiveInteraction != null)
            {
                if (i_PositiveInteraction.Value == true)
                {
                    PromotionsManager.NotifyMessagePositiveAction(i_MessageVM.Message, i_IntervalSinceViewedSeconds);
                }
                else
                {
                    PromotionsManager.NotifyMessageNegativeAction(i_MessageVM.Message, i_IntervalSinceViewedSeconds);
                }
            }


            PromotionsWithBubbliconScan(5);
            
        }

       
        /// <summary>
        /// Unlike NotifyMessageInteracted, the entry is kept and marked Closed with no view area,
        /// so the next rebuild drops it. The message must still be in the dictionary with a view
        /// area set, since the indexer and the dismiss call would otherwise throw.
        /// </summary>
        public void NotifyTargetViewAreaClosedWithoutInteraction(PromoLayerMessageViewModel i_MessageVM)
        {
            i_MessageVM.MessageDismissed();

            PromoLayerManagerMessageData data = m_ManagerMessagesData[i_MessageVM.Message.Id];
            data.ViewAreaVM.DismissPromoViewArea();
            data.ViewAreaVM = null;
            PromotionsManager.NotifyMessageClosed(i_MessageVM.Message);

            s_Logger.LogInfo("TargetViewArea is set to null ------");
            i_MessageVM.Status = ePromoLayerMessageStatus.Closed;
        }
       
    }
}
