/*
 * Runs the marketplace window, which has an apps store tab and a games store tab. At construction
 * it builds category page view models from fixed IDs and then appends the categories returned by
 * the marketplace service. Change callbacks on the dependency properties send selection, tab and
 * view-state changes to handler methods. Typed search text waits out a 200 ms debounce timer and
 * is then applied as a server search in the apps tab or as a local filter over installed games in
 * the games tab. The games tab keeps the installed games list in step with settings and detection,
 * refreshes stats every five minutes, and exchanges state with an embedded web games store through
 * ExecuteMethod calls once ConnectAPIs has supplied it. The redeem-code flow and the login box are
 * linked through RedeemAppFlowState and ShowLoginBox.
 */
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.API;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Framework.Logging;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.Core.MarketPlaceLegacy;
using IxneVia.Client.BL.PurplizerAdapters;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.Core.Actions;
using IxneVia.Client.Core.Commands;
using IxneVia.Client.Core.Data;
using IxneVia.Client.Core.Locales;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.ViewModels.WindowMarketplaceViewModels;
using IxneVia.Client.Core.ViewModels.WindowMarketplaceViewModels.Enums;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.DTOs.Marketplace;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// Most bindable state lives in dependency properties. Their change callbacks, not the setters,
    /// hold the logic, and WPF runs them only when the value actually changes. Assigning ViewState,
    /// SelectedCategoryViewModel or GamesAppsViewState can therefore start searches, queries and
    /// analytics, while assigning the same value again does nothing.
    /// </summary>
    public class WindowMarketplaceViewModel : BaseWindowViewModel
    {
        #region Fields

        /// <summary>
        /// GotoTouchFoxAppAsync looks up this ID in CategoryViewModels. A category with this ID
        /// exists only if the server category list contained one.
        /// </summary>
        private const string k_TouchFoxCategoryID = "TouchFox";
        /// <summary>
        /// Created in the constructor outside design time. It performs add-on install, uninstall
        /// and launch, and raises the install-state and installation-error events handled below.
        /// </summary>
        private IMarketplaceManager m_MarketplaceManager;
        /// <summary>
        /// Bridge to the apps store web page, set by ConnectAPIs. UpdateInstallState does nothing
        /// while it is null.
        /// </summary>
        private IxneviaMarketplace m_MarketplaceAPI;
        /// <summary>
        /// Bridge to the games store web page, set by ConnectAPIs. While it is null,
        /// changeGamesCategory caches the request and updateDataInGamesStore skips its call.
        /// </summary>
        private IxneviaGamesStore m_GamesStoreAPI;
        /// <summary>
        /// Package ID waiting to be selected once the TouchFox category's add-on list exists. It is
        /// cleared on every navigation attempt, whether or not a matching add-on was found.
        /// </summary>
        private string m_PendingNavigationTouchFoxAppId;
        /// <summary>
        /// The five redeem command fields are created lazily by their property getters rather than
        /// in initializeCommands.
        /// </summary>
        private ICommand m_CommandStartRedeemFlow;
        private ICommand m_CommandCloseRedeemFlow;
        private ICommand m_CommandRedeemCode;
        private ICommand m_CommandInstallRedeemedApp;
        private ICommand m_CommandLaunchRedeemedApp;
        /// <summary>
        /// Debounce timer for typing in the search box. Each text change restarts it, and it is
        /// stopped when it fires.
        /// </summary>
        private ExtendedTimer m_SearchTimer;
        /// <summary>
        /// Search text last applied in the apps tab. onEnterViewState puts it back into the search
        /// box when the user returns to that tab.
        /// </summary>
        private string m_AppsStoreLastSearch;
        /// <summary>
        /// Apps category that was selected when a search started. It is reselected when the search
        /// box is cleared to an empty string.
        /// </summary>
        private MarketPlaceAppsCategoryPageViewModel m_SelectedAppstoreCategoryBeforeSearch;
        /// <summary>
        /// Keeps the games loading indication visible for a minimum of one second from the moment
        /// it was switched on.
        /// </summary>
        private MinimumTimeEnforcer m_MinimumGamesViewLoadingTimeEnforcer;
        /// <summary>
        /// Ticks every five minutes to refresh stats. Every fetch restarts it, so the next tick
        /// always comes five minutes after the latest request.
        /// </summary>
        private DispatcherTimer m_GamesViewStatsTimer;
        /// <summary>
        /// Backing flags for the private in-flight properties below. Their setters recompute
        /// ShowGamesViewStatsRefreshingIndication.
        /// </summary>
        private bool m_IsMyGamesStatsUpdating;
        private bool m_IsGamestoreStatsUpdating;
        /// <summary>
        /// Set when detectInstalledGames starts a scan, and nothing in this class resets it.
        /// Automatic detection on entering the games view therefore runs only while no scan has yet
        /// been started in this instance.
        /// </summary>
        private bool m_DetectionForInstalledGamesRanInThisSession;
        #endregion //Fields

        #region Properties

        /// <summary>
        /// Exposes the same manager the commands use, so callers can act on add-ons outside this
        /// view model.
        /// </summary>
        public IMarketplaceManager MarketplaceManager { get { return m_MarketplaceManager; } }
        #endregion //Properties

        #region Constructor

        /// <summary>
        /// Outside the designer, the body creates the manager, commands, categories, games tab,
        /// search timer and top bar. In the designer all of that is skipped, so collections and
        /// commands stay null; only CloseWindowSequence is set in both cases.
        /// </summary>
        public WindowMarketplaceViewModel()
            : base("WindowMarketplace", true)
        {
            if (!UIHelper.IsInDesignTime)
            {
                m_MarketplaceManager = new MarketplaceManager();
                // The manager raises this event for any package. UpdateInstallState ignores
                // packages other than the selected one.
                m_MarketplaceManager.UpdateInstallState += UpdateInstallState;
                m_MarketplaceManager.InstallationError += m_MarketplaceManager_InstallationError;
                // The one-second minimum applies only to the games view loading indication. See
                // changeGamesViewLoadingIndicationWithMinimumTime.
                m_MinimumGamesViewLoadingTimeEnforcer = new MinimumTimeEnforcer(TimeSpan.FromSeconds(1d));

                // Commands are bound first. initializeCategories may add server categories at once
                // if the marketplace service already holds its data.
                initializeCommands();
                initializeCategories();
                // Must run before initializeTopBar. The top bar can call resetMyGamesStats right
                // away, and that iterates InstalledGamesViewModels, which is created here.
                initializeGamesTab();
                initializeSearchTimer();

                // Wires chat-state and internet-connection events and sets the first information
                // bar state.
                initializeTopBar();
                // Shown until the user has handled it once. The setting is persisted by
                // appstoreGuidanceLayerHandled.
                ShowAppStoreGuidanceLayer = !SettingsBL.StaticGuidanceLayer.GuidanceLayer_AppstoreGuidance_Handled.Value;
            }

            // Set in both branches so the window close behaviour is defined even in the designer.
            CloseWindowSequence = eCloseWindowSequence.Close;
        }


        /// <summary>
        /// Opens a message box titled with the package title of the failed add-on. Its left button
        /// calls messageAppCannotBeInstalled_UpdateButtonClicked, which starts an update check. The
        /// right button is only made visible here.
        /// </summary>
        void m_MarketplaceManager_InstallationError(object sender, InstallationErrorEventArgs e)
        {
            MessageBoxWindowProperties messageBoxProperties = new MessageBoxWindowProperties();
            messageBoxProperties.MessageTitleText = String.Format(ResourcesCommon.WindowMessageBox_AppCantBeInstalledOnCurrentVer_Title, e.PackageTitle);
            messageBoxProperties.MessageBodyText = ResourcesCommon.WindowMessageBox_AppCantBeInstalledOnCurrentVer_Message;
            messageBoxProperties.ButtonLeftText = ResourcesCommon.WindowMessageBox_AppCantBeInstalledOnCurrentVer_Button;
            messageBoxProperties.ShowButtonRight = true;
            messageBoxProperties.CallbackLeftButtonClicked = messageAppCannotBeInstalled_UpdateButtonClicked;
            WindowsManager.Instance.MessageAndErrorWindowsManagerObj.OpenMessageBoxWindow(messageBoxProperties, eWindowID.MessageBoxAppCannotBeInstalled);
        }

        /// <summary>
        /// Sends "opened" analytics for whichever tab GamesAppsViewState now holds.
        /// handleGamesAppsViewStateChanged calls it on each real tab switch. The apps branch also
        /// sends one-, seven- and thirty-day unique counters, which the games branch does not.
        /// </summary>
        public void HandleAnalyticsAuditing()
        {
            switch (GamesAppsViewState)
            {
                case eGamesAppsViewState.AppsView:
                    LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.OpenAppsStore, 1);
                    GAnalyticsAuditerHelper.AuditEvent("Open AppsStore");
                    // The unique counter call receives the stored stats setting. The setting is
                    // saved right after, so any change the call makes to it persists.
                    LoginSession.Instance.IxneviaService.SendUniqueAnalyticsCounterAsync(
                        eIxneviaAnalytics.Stats_UniqueOpenAppStore1Day,
                        eIxneviaAnalytics.Stats_UniqueOpenAppStore7Days,
                        eIxneviaAnalytics.Stats_UniqueOpenAppStore30Days,
                        SettingsBL.StaticStats.UniqueOpenAppStore);
                    SettingsBL.StaticStats.SaveAsync();

                    // The funnel flag is written and saved on every open, not only the first.
                    SettingsBL.StaticGeneral.Funnel_OpenAppstorePublished.Value = true;
                    SettingsBL.StaticGeneral.SaveAsync();
                    break;
                case eGamesAppsViewState.GamesView:
                    LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.OpenGamesStore, 1);
                    GAnalyticsAuditerHelper.AuditEvent("Open GamesStore");
                    SettingsBL.StaticGeneral.Funnel_OpenGamesStorePublished.Value = true;
                    SettingsBL.StaticGeneral.SaveAsync();
                    break;
            }
        }

        /// <summary>
        /// Same as the overload with false, so the live internet state decides.
        /// </summary>
        public void SyncTopIndicationBar()
        {
            SyncTopIndicationBar(false);
        }
        /// <summary>
        /// Picks the bar state in priority order. First, a visible games guidance layer collapses
        /// the bar. Next comes no internet, unless i_ForceConnectedToTheInternet is true. Then any
        /// login state other than LoggedIn or NotLoggedIn. Otherwise the bar collapses. Callers
        /// that have just received server data pass true so a stale offline flag does not show the
        /// error. Example: guidance layer showing and internet down still gives Collapse.
        /// </summary>
        public void SyncTopIndicationBar(bool i_ForceConnectedToTheInternet)
        {
            if (ShowGamesStoreGuidanceLayer)
            {
                MarketPlaceTopInformationBarViewState = eMarketPlaceTopInformationBarViewState.Collapse;
            }
            else if (!LoginSession.Instance.InternetConnectionManager.IsConnectedToTheInternet && !i_ForceConnectedToTheInternet)
            {
                MarketPlaceTopInformationBarViewState = eMarketPlaceTopInformationBarViewState.InternetConnectionErrorView;
            }
            else if (LoginState != eViewLoginState.LoggedIn && LoginState != eViewLoginState.NotLoggedIn)
            {
                MarketPlaceTopInformationBarViewState = eMarketPlaceTopInformationBarViewState.LoggedOutView;
            }
            else
            {
                MarketPlaceTopInformationBarViewState = eMarketPlaceTopInformationBarViewState.Collapse;
            }
        }
        /// <summary>
        /// Assigns the command dependency properties the view binds to. The redeem commands are not
        /// set here because their getters create them on demand.
        /// </summary>
        private void initializeCommands()
        {
            CommandTileOrAppClicked = new RelayCommand(commandTileOrAppClickedExecuted);
            CommandAddOnButtonInstallClicked = new RelayCommand(commandButtonInstalledClickedExecuted);
            CommandAppViewFinishedLoading = new RelayCommand(CommandAppViewFinishedLoadingExecuted);
            CommandButtonBackClicked = new RelayCommand(CommandButtonBackClickedExecuted);
            CommandCategoryTabHeaderClicked = new RelayCommand(commandCategoryTabHeaderClickedExecuted);
            CommandSearchBoxEntereKeyPressed = new RelayCommand(commandSearchBoxEntereKeyPressedExecuted);
            CommandSwitchToAppsTab = new RelayCommand(commandSwitchToAppsTabExecuted);
            CommandSwitchToGamesTab = new RelayCommand(commandSwitchToGamesTabExecuted);
            CommandSwitchToTilesView = new RelayCommand(commandSwitchToTilesViewExecuted);
            CommandSwitchToListView = new RelayCommand(commandSwitchToListViewExecuted);
            CommandButtonStartAutoGamesScanClicked = new RelayCommand(commandButtonStartAutoGamesScanExecuted);
            CommandButtonCancelAutomaticGamesDetection = new RelayCommand(commandButtonCloseAutomaticGameDetectionExecuted);
            CommandButtonOpenManualDetectionViewClicked = new RelayCommand(openManualGameDetectionView);
            CommandButtonCloseManualDetection = new RelayCommand(commandButtonCloseManualDetectionExecuted);
            CommandSignInButtonClicked = new RelayCommand(commandSignInButtonClickedExecuted);
            CommandButtonCloseLoginBox = new RelayCommand(commandButtonCloseLoginBoxExecuted);
            CommandRetryButtonClicked = new RelayCommand(commandRetryButtonClickedExecuted);
            CommandButtonLaunchGameClicked = new RelayCommand(commandButtonLaunchGameClickedExecuted);
            CommandButtonAddRemoveFromDockClicked = new RelayCommand(commandButtonAddRemoveFromDockClickedExecuted);
            CommandLoginButtonClicked = new RelayCommand(commandLoginButtonClickedExecuted);
            // The manual refresh command uses the same method as the five-minute timer tick.
            // Requests already in flight are skipped there, so repeated clicks do not stack.
            CommandButtonRefreshStatsClicked = new RelayCommand(getMyGamesAndGamestoreStatsFromServer);
            CommandGamesStoreGuidanceLayerHandledClicked = new RelayCommand(commandGamesStoreGuidanceLayerHandledClickedExecuted);
            CommandAppsStoreGuidanceLayerHandledClicked = new RelayCommand(commandAppsStoreGuidanceLayerHandledClickedExecuted);
        }

        /// <summary>
        /// Adds the fixed categories first: Featured, New and My Apps for apps, then My Games,
        /// Friends' Games and Featured for games. The two queries that follow append server
        /// categories after them. rePopulateServerCategories falls back to index 0 of the apps
        /// list, which is Featured unless it has been removed.
        /// </summary>
        private void initializeCategories()
        {
            CategoryViewModels = new ObservableCollection<MarketPlaceAppsCategoryPageViewModel>();
            GamesCategoryViewModels = new ObservableCollection<MarketplaceGamesCategoryPageViewModel>();

            CategoryViewModels.Add(new MarketPlaceAppsCategoryPageViewModel(MarketPlaceBaseCategoryPageViewModel.s_CatgoryID_Apps_Featured, this));
            CategoryViewModels.Add(new MarketPlaceAppsCategoryPageViewModel(MarketPlaceBaseCategoryPageViewModel.s_CatgoryID_Apps_New, this));
            MarketPlaceAppsCategoryPageViewModel myApps = new MarketPlaceAppsCategoryPageViewModel(MarketPlaceBaseCategoryPageViewModel.s_CatgoryID_Apps_MyApps, this);
            // My Apps uses its own content style and is shown as apps rather than the default
            // presentation.
            myApps.ContentStyleKey = "StyleMarketplaceControlAppsView";
            myApps.IsContentViewedAsApps = true;
            CategoryViewModels.Add(myApps);

            // My Games is marked ready at once because its content is built locally.
            // handleSelectedGamesCategoryChanged reads IsContentReady, so selecting it shows no
            // loading indication.
            GamesCategoryViewModels.Add(new MarketplaceGamesCategoryPageViewModel(MarketPlaceBaseCategoryPageViewModel.s_CatgoryID_Games_MyGames, this) { IsContentReady = true });
            GamesCategoryViewModels.Add(new MarketplaceGamesCategoryPageViewModel(MarketPlaceBaseCategoryPageViewModel.s_CatgoryID_Games_FriendsGames, this));
            GamesCategoryViewModels.Add(new MarketplaceGamesCategoryPageViewModel(MarketPlaceBaseCategoryPageViewModel.s_CatgoryID_Games_Featured, this));
            // Both queries may finish later. Their PropertyChanged handlers then rebuild the
            // server part of each list.
            executeCategoriesQuery();
            executeGameCategoriesQuery();
        }

        /// <summary>
        /// Subscribes before checking the state so later progress is not missed. If the categories
        /// are already queried at call time they are added at once. The handler may still rebuild
        /// them when the result reaches AppsDataQueried or Done.
        /// </summary>
        private void executeGameCategoriesQuery()
        {
            MarketplaceGameCategoriesQueryResult gameCategoriesQueryResult = marketplaceService.QueryGameCategories();
            gameCategoriesQueryResult.PropertyChanged += gamecategoriesQueryResult_PropertyChanged;

            if (gameCategoriesQueryResult.QueryDataState == eCategoriesQueryDataState.CategoriesDataQueried)
            {
                initializeServerGameCategories(gameCategoriesQueryResult.Categories);
            }
        }

        /// <summary>
        /// Same pattern as executeGameCategoriesQuery, for the apps tab. The handler here also
        /// reacts to a NetworkError state.
        /// </summary>
        private void executeCategoriesQuery()
        {
            MarketplaceCategoriesQueryResult categoriesQueryResult = marketplaceService.QueryCategories();
            categoriesQueryResult.PropertyChanged += categoriesQueryResult_PropertyChanged;

            if (categoriesQueryResult.QueryDataState == eCategoriesQueryDataState.CategoriesDataQueried)
            {
                initializeServerCategories(categoriesQueryResult.Categories);
            }
        }

        /// <summary>
        /// Static callback for GamesAppsViewState that forwards the old and new values. Because WPF
        /// calls it only on a real change, setting the current tab again sends no analytics.
        /// </summary>
        private static void GamesAppsViewState_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowMarketplaceViewModel me = d as WindowMarketplaceViewModel;
            me.handleGamesAppsViewStateChanged((eGamesAppsViewState)e.OldValue, (eGamesAppsViewState)e.NewValue);
        }

        /// <summary>
        /// Entering AppView sets SearchBoxText to null. handleSearchRequest(null) in the apps tab
        /// only records null as the last search, so the remembered apps search is dropped without
        /// starting a new query. Any ViewState change then dismisses the apps guidance layer if it
        /// is showing.
        /// </summary>
        private static void ViewState_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowMarketplaceViewModel me = d as WindowMarketplaceViewModel;

            if (me.ViewState == eMarketplaceViewState.AppView)
            {
                me.SearchBoxText = null;
                me.handleSearchRequest(me.SearchBoxText);
            }

            me.appstoreGuidanceLayerHandled();
        }

        /// <summary>
        /// The old tab is left first, which closes the redeem flow when leaving apps. Then the new
        /// view is audited, manual detection is closed and analytics are sent. Only after that does
        /// the new tab's setup run.
        /// </summary>
        private void handleGamesAppsViewStateChanged(eGamesAppsViewState i_OldState, eGamesAppsViewState i_NewState)
        {
            onLeaveViewState(i_OldState);
            CommonWindowsManager.AuditWindowView("Marketplace_" + i_NewState);

            IsManualDetectionInProgress = false;
            HandleAnalyticsAuditing();
            onEnterViewState(i_NewState);
        }

        /// <summary>
        /// Search is disabled before SearchBoxText is restored. The text callback restarts the
        /// debounce timer only when SearchEnabled is true, so restoring the previous term does not
        /// fire a new search.
        /// </summary>
        private void onEnterViewState(eGamesAppsViewState i_NewState)
        {
            switch (i_NewState)
            {
                case eGamesAppsViewState.AppsView:
                    toggleSearchEnabled(false);
                    SearchBoxText = m_AppsStoreLastSearch;
                    // In the apps tab this simply re-enables search.
                    toggleSearchEnabled(true);
                    // Re-read on every entry because the handled flag can change after login.
                    ShowAppStoreGuidanceLayer = !SettingsBL.StaticGuidanceLayer.GuidanceLayer_AppstoreGuidance_Handled; //could have changed from server after logIn
                    
                    // Entering the apps tab counts the games store guidance layer as handled.
                    GamesStoreGuidanceLayerHandled();
                    break;
                case eGamesAppsViewState.GamesView:
                {
                    toggleSearchEnabled(false);
                    SearchBoxText = GamesStoreLastSearchTerm;
                    // In the games tab this enables search only when My Games is selected and
                    // operational; otherwise the value stays false.
                    toggleSearchEnabled(true);
                    // Counts entries with both ManuallyAdded and WasAutoAddedByProcessDetection
                    // false. If there are none and no scan has run yet, detection starts
                    // automatically. Example: settings holding only manually added games still
                    // trigger one scan.
                    bool installedGamesOfTypeManualWasFound =
                        SettingsBL.StaticGeneral.InstalledGames.Value.Any(obj => obj.ManuallyAdded == false && obj.WasAutoAddedByProcessDetection == false);
                    if (!m_DetectionForInstalledGamesRanInThisSession && !installedGamesOfTypeManualWasFound)
                    {
                        detectInstalledGames();
                    }

                    ShowGamesStoreGuidanceLayer = !SettingsBL.StaticGuidanceLayer.GuidanceLayer_GamesStoreGuidance_Handled; //could have changed from server after logIn
                    // Likewise, entering the games tab counts the apps guidance layer as handled,
                    // if it is showing.
                    appstoreGuidanceLayerHandled();
                }
                    break;
            }
        }

        /// <summary>
        /// Only the apps tab has cleanup: any redeem flow in progress is closed, which also clears
        /// the entered code.
        /// </summary>
        private void onLeaveViewState(eGamesAppsViewState i_OldState)
        {
            switch (i_OldState)
            {
                case eGamesAppsViewState.AppsView:
                    closeRedeemFlow();
                    break;
                case eGamesAppsViewState.GamesView:
                    break;
            }
        }

        /// <summary>
        /// Reacts only to QueryDataState. On Done, AppsImagesDataQueried or AppsDataQueried it
        /// unsubscribes, so it acts at most once. It rebuilds only for Done or AppsDataQueried. If
        /// AppsImagesDataQueried arrives first, the handler detaches without rebuilding.
        /// </summary>
        private void gamecategoriesQueryResult_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            MarketplaceGameCategoriesQueryResult categoryQueryResult = sender as MarketplaceGameCategoriesQueryResult;

            if (e.PropertyName == "QueryDataState")
            {
                if (categoryQueryResult.QueryDataState == eCategoriesQueryDataState.Done ||
                    categoryQueryResult.QueryDataState == eCategoriesQueryDataState.AppsImagesDataQueried ||
                    categoryQueryResult.QueryDataState == eCategoriesQueryDataState.AppsDataQueried)
                {
                    categoryQueryResult.PropertyChanged -= gamecategoriesQueryResult_PropertyChanged;
                    if (categoryQueryResult.QueryDataState == eCategoriesQueryDataState.Done
                        || categoryQueryResult.QueryDataState == eCategoriesQueryDataState.AppsDataQueried)
                    {
                        rePopulateServerGameCategories(categoryQueryResult);
                    }
                }
            }
        }

        /// <summary>
        /// Same one-shot rule as the games handler. After a rebuild the bar is synced with the
        /// connection forced on, because data just arrived from the server. A NetworkError state
        /// shows the connection error bar, and the subscription stays in place for a later success.
        /// </summary>
        private void categoriesQueryResult_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            MarketplaceCategoriesQueryResult categoryQueryResult = sender as MarketplaceCategoriesQueryResult;

            if (e.PropertyName == "QueryDataState")
            {
                if (categoryQueryResult.QueryDataState == eCategoriesQueryDataState.Done ||
                    categoryQueryResult.QueryDataState == eCategoriesQueryDataState.AppsImagesDataQueried ||
                    categoryQueryResult.QueryDataState == eCategoriesQueryDataState.AppsDataQueried)
                {
                    categoryQueryResult.PropertyChanged -= categoriesQueryResult_PropertyChanged;
                    if (categoryQueryResult.QueryDataState == eCategoriesQueryDataState.Done
                        || categoryQueryResult.QueryDataState == eCategoriesQueryDataState.AppsDataQueried)
                    {
                        rePopulateServerCategories(categoryQueryResult);
                       SyncTopIndicationBar(true);
                    }
                }
            }
            else if (e.PropertyName == "State" && categoryQueryResult.State == eMarketplaceResultState.NetworkError)
            {
                MarketPlaceTopInformationBarViewState = eMarketPlaceTopInformationBarViewState.InternetConnectionErrorView;
            }
        }

        /// <summary>
        /// Removes the categories marked as subtitles and adds those from the result. If a category
        /// with the previously selected ID still exists, ViewState is set to MainView. Otherwise My
        /// Games is selected. SelectedGamesCategoryViewModel itself is not reassigned in the first
        /// case.
        /// </summary>
        private void rePopulateServerGameCategories(MarketplaceGameCategoriesQueryResult i_QueryResult)
        {
            MarketplaceGamesCategoryPageViewModel selectedCateogryBackup = SelectedGamesCategoryViewModel;
            GamesCategoryViewModels.RemoveWhere(categoryVM => categoryVM.IsViewedAsSubtitle);
            initializeServerGameCategories(i_QueryResult.Categories);
            if (selectedCateogryBackup != null
                && GamesCategoryViewModels.Where(categoryVM => categoryVM.ID == selectedCateogryBackup.ID).Count() > 0)
            {
                //we may be in featured game store so force loading indications
                ViewState = eMarketplaceViewState.MainView;
            }
            else
            {
                SwitchToGameCategoryByID(MarketPlaceBaseCategoryPageViewModel.s_CatgoryID_Games_MyGames);
            }
        }

        /// <summary>
        /// Apps version of the rebuild. If the selected ID still exists, the selection handler runs
        /// again to reload its content; otherwise the first category in the list is selected.
        /// </summary>
        private void rePopulateServerCategories(MarketplaceCategoriesQueryResult i_QueryResult)
        {
            MarketPlaceAppsCategoryPageViewModel selectedCateogryBackup = SelectedCategoryViewModel;
            CategoryViewModels.RemoveWhere(categoryVM => categoryVM.IsViewedAsSubtitle);
            initializeServerCategories(i_QueryResult.Categories);
            if (selectedCateogryBackup != null
                && CategoryViewModels.Where(categoryVM => categoryVM.ID == selectedCateogryBackup.ID).Count() > 0)
            {
                handleSelectedCategoryChanged();
            }
            else
            {
                SelectedCategoryViewModel = CategoryViewModels.ElementAt(0);
            }
        }

        /// <summary>
        /// Builds one games page per server category, titled from its CategoryData. Only the first
        /// is flagged IsViewedAsFirstSubtitle. Example: three categories give indices 0, 1 and 2,
        /// and only index 0 is flagged.
        /// </summary>
        private void initializeServerGameCategories(MarketplaceCategory[] i_Categories)
        {
            for (int i = 0; i < i_Categories.Length; i++)
            {
                bool viewAsFirstSubtitle = i == 0;
                GamesCategoryViewModels.Add(new MarketplaceGamesCategoryPageViewModel(i_Categories[i], this) { CategoryName = i_Categories[i].CategoryData.Title, IsViewedAsFirstSubtitle = viewAsFirstSubtitle });
            }
        }

        /// <summary>
        /// Apps counterpart of initializeServerGameCategories, with the same first-subtitle rule.
        /// </summary>
        private void initializeServerCategories(MarketplaceCategory[] i_Categories)
        {
            for (int i = 0; i < i_Categories.Length; i++)
            {
                bool viewAsFirstSubtitle = i == 0;
                CategoryViewModels.Add(new MarketPlaceAppsCategoryPageViewModel(i_Categories[i], this) { CategoryName = i_Categories[i].CategoryData.Title, IsViewedAsFirstSubtitle = viewAsFirstSubtitle });
            }
        }

        /// <summary>
        /// Finds the list that matches the source's runtime type, finds the source in it by
        /// reference, and sets the margin of the item after it. If the source is last or not found,
        /// the index stays at Count and nothing changes. Example: source at index 2 of 5 gives the
        /// margin to index 3.
        /// </summary>
        public void UpdateMarginOnNextCategory(MarketPlaceBaseCategoryPageViewModel i_SourceCategoryVM, Thickness i_TargetMargin)
        {
            IEnumerable<MarketPlaceBaseCategoryPageViewModel> categoryList = getCategoryPageViewModelsByType(i_SourceCategoryVM.GetType());
            int nextCategoryIdx = categoryList.Count();
            for (int i = 0; i < categoryList.Count(); i++)
            {
                if (categoryList.ElementAt(i) == i_SourceCategoryVM)
                {
                    nextCategoryIdx = i + 1;
                }
            }

            if (nextCategoryIdx < categoryList.Count())
            {
                categoryList.ElementAt(nextCategoryIdx).CategoryViewMargin = i_TargetMargin;
            }
        }

        /// <summary>
        /// Only the exact apps page type maps to CategoryViewModels. Every other type, the base
        /// type included, maps to the games list.
        /// </summary>
        private IEnumerable<MarketPlaceBaseCategoryPageViewModel> getCategoryPageViewModelsByType(Type i_CategoryPageViewModelType)
        {
            IEnumerable<MarketPlaceBaseCategoryPageViewModel> categoryList;
            if (i_CategoryPageViewModelType == typeof(MarketPlaceAppsCategoryPageViewModel))
            {
                categoryList = CategoryViewModels.Cast<MarketPlaceBaseCategoryPageViewModel>();
            }
            else //MarketplaceGamesCategoryPageViewModel
            {
                categoryList = GamesCategoryViewModels.Cast<MarketPlaceBaseCategoryPageViewModel>();
            }

            return categoryList;
        }

        /// <summary>
        /// Subscribes to chat state only if the chat model exists now. The first sync passes true
        /// so stats are not fetched during construction. Internet changes are always subscribed,
        /// and the bar is synced at the end.
        /// </summary>
        private void initializeTopBar()
        {
            if (LoginSession.Instance.IxneviaChatService.Model != null)
            {
                (LoginSession.Instance.IxneviaChatService.Model as PurplizerServiceModelBase).StateChanged += purplizerServiceModelBase_StateChanged;
                
                handleIxneviaChat_StateChanged(true);
            }

            LoginSession.Instance.InternetConnectionManager.InternetConnectionChanged += InternetConnectionManager_InternetConnectionChanged;
            SyncTopIndicationBar();
        }


        /// <summary>
        /// Any chat state change runs the non-initial path, which also fetches stats on reaching
        /// LoggedIn.
        /// </summary>
        void purplizerServiceModelBase_StateChanged(object sender, EventArgs e)
        {
            handleIxneviaChat_StateChanged(false);
        }

        /// <summary>
        /// Callback for the left button of the "can't be installed" message box.
        /// </summary>
        void messageAppCannotBeInstalled_UpdateButtonClicked(MessageBoxResults i_MessageBoxResults)
        {
            WindowUpdateViewModel.CheckForUpdates();
        }
        /// <summary>
        /// Maps the chat service state to LoginState. LoggedOut clears the stats and fades the
        /// stats button out. LoggedIn hides the login box; outside initialisation it also fetches
        /// stats and fades the button in. States not listed leave LoginState as it was. The bar is
        /// synced on every call.
        /// </summary>
        private void handleIxneviaChat_StateChanged(bool i_InitState)
        {
            ePurplizerServiceState state = (LoginSession.Instance.IxneviaChatService.Model as PurplizerServiceModelBase).State;
            switch (state)
            {
                case ePurplizerServiceState.LoggedOut:
                    LoginState = eViewLoginState.LoggedOut;
                    resetMyGamesStats();
                    computeGameStatsButtonDisplayState(eGameStatsButtonStateChangeTrigger.LoggedOutOrConnectionLost);
                    break;
                case ePurplizerServiceState.IdleNotLoggedIn:
                    LoginState = eViewLoginState.NotLoggedIn;
                    break;
                case ePurplizerServiceState.LoggedIn:
                    // LoginState is set before ShowLoginBox is hidden. Closing the box runs
                    // onLoginBoxClosed, which needs LoggedIn to move a pending redeem to code
                    // entry.
                    LoginState = eViewLoginState.LoggedIn;
                    ShowLoginBox = false;
                    if (!i_InitState)
                    {
                        getMyGamesAndGamestoreStatsFromServer();
                        computeGameStatsButtonDisplayState(eGameStatsButtonStateChangeTrigger.LogeedInOrConnectionRestored);
                    }
                    break;
                case ePurplizerServiceState.FirstConnectionAttempt:
                    LoginState = eViewLoginState.TryingFirstConnection;
                    break;
                case ePurplizerServiceState.Offline:
                    LoginState = eViewLoginState.TryingReconnect;
                    break;
                case ePurplizerServiceState.Connecting:
                // Partial or lost connections count as logged out for the view, so the bar shows
                // the logged-out state.
                case ePurplizerServiceState.BillboardsAndStatsConnectedOnly:
                case ePurplizerServiceState.ServerConnectionLost:
                    LoginState = eViewLoginState.LoggedOut;
                    break;
                default:
                    break;
            }

            SyncTopIndicationBar();
        }

        /// <summary>
        /// When the error bar is showing and the connection is back, the retry handler runs and the
        /// stats button is restored. When offline, stats are cleared and the button fades out. In
        /// both cases the bar is then synced with the live connection state.
        /// </summary>
        void InternetConnectionManager_InternetConnectionChanged(object sender, InternetConnectionChangedEventArgs e)
        {
            if (MarketPlaceTopInformationBarViewState == eMarketPlaceTopInformationBarViewState.InternetConnectionErrorView && LoginSession.Instance.InternetConnectionManager.IsConnectedToTheInternet)
            {
                commandRetryButtonClickedExecuted();
                computeGameStatsButtonDisplayState(eGameStatsButtonStateChangeTrigger.LogeedInOrConnectionRestored);
            }

            if (!LoginSession.Instance.InternetConnectionManager.IsConnectedToTheInternet)
            {
                resetMyGamesStats();
                computeGameStatsButtonDisplayState(eGameStatsButtonStateChangeTrigger.LoggedOutOrConnectionLost);
            }

            SyncTopIndicationBar();
        }

        /// <summary>
        /// Only non-null selections are handled. Clearing the selection at the start of a search
        /// does not reset the view.
        /// </summary>
        private static void SelectedCategoryViewModel_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowMarketplaceViewModel me = d as WindowMarketplaceViewModel;
            if (me.SelectedCategoryViewModel != null)
            {
                me.handleSelectedCategoryChanged();
            }
        }

        /// <summary>
        /// For a category not yet queried, shows the loading indication and queries it. For a
        /// queried category with missing images, shows loading and downloads them. In both cases
        /// the search is then cleared and MainView shown. The Back command and the apps rebuild
        /// call this directly to re-enter the current category.
        /// </summary>
        private void handleSelectedCategoryChanged()
        {
            if (SelectedCategoryViewModel != null)
            {
                if (!SelectedCategoryViewModel.IsAlreadyQueried)
                {
                    SelectedCategoryViewModel.ShouldShowLoadingIndication = true;
                    queryCategory(SelectedCategoryViewModel.ID);
                }
                else if (!SelectedCategoryViewModel.IsContentReady)
                {
                    SelectedCategoryViewModel.ShouldShowLoadingIndication = true;
                    SelectedCategoryViewModel.DownloadMissingImages();
                }

                // Setting null does not start the timer, and handleSearchRequest(null) in apps
                // only clears the remembered search.
                SearchBoxText = null;
                handleSearchRequest(SearchBoxText);
                ViewState = eMarketplaceViewState.MainView;
            }
        }

        private void queryCategory(string i_CategoryID)
        {
        }

        /// <summary>
        /// The parameter is an object array: the add-on view model and an operation-in-progress
        /// flag. A null or UnsetValue flag, as from an unresolved binding, counts as false.
        /// NotInstalled and UpdateAvailable install, Installed uninstalls, and other states do
        /// nothing. Nothing happens while an operation is running.
        /// </summary>
        private void commandButtonInstalledClickedExecuted(object i_Parameters)
        {
            object[] paramArray = i_Parameters as object[];
            bool isOperationInProgress = paramArray[1] != null && paramArray[1] != DependencyProperty.UnsetValue ? (bool)paramArray[1] : false;

            if (!isOperationInProgress)
            {
                AddOnViewModel addOnViewModel = paramArray[0] as AddOnViewModel;
                switch (addOnViewModel.MarketplaceAddOnObject.Package.InstallState)
                {
                    case eInstallState.NotInstalled:
                    case eInstallState.UpdateAvailable:
                        m_MarketplaceManager.InstallAddOn(addOnViewModel);
                        break;
                    case eInstallState.Installed:
                        m_MarketplaceManager.UninstallAddOn(addOnViewModel, addOnViewModel.MarketplaceAddOnObject.Package);
                        break;
                }
            }
        }

        /// <summary>
        /// Creates the process object and does not keep a reference to it. redeemCode relies on
        /// i_AddOnReadyCallback for success and on i_EmptyResultsCallback to show an invalid-code
        /// error.
        /// </summary>
        public static void CreateAddOnViewModelForDockInstallationAsync(string i_PackageID, MarketplaceAddOnReadyCallback i_AddOnReadyCallback, object i_State, EventHandler i_EmptyResultsCallback = null)
        {
            new MarketPlaceAddOnCreationProcessForDockInstallation(i_PackageID, i_AddOnReadyCallback, i_State, i_EmptyResultsCallback);
        }

        /// <summary>
        /// Tiles and list rows both pass the add-on view model as the command parameter.
        /// </summary>
        private void commandTileOrAppClickedExecuted(object i_Paramater)
        {
            AddOnViewModel addOnViewModel = i_Paramater as AddOnViewModel;
            selectAddOnViewModel(addOnViewModel);
        }

        /// <summary>
        /// If the details URL differs from the current one, the new URL is set, the page is told
        /// the install state and the view waits in Loading until CommandAppViewFinishedLoading. The
        /// same URL means the page is already loaded, so the view goes straight to AppView.
        /// SelectedAddOnViewModel is set first because UpdateInstallState matches on it.
        /// </summary>
        private void selectAddOnViewModel(AddOnViewModel i_AddOnViewModel)
        {
            SelectedAddOnViewModel = i_AddOnViewModel;
            if (SelectedAddOnURL != i_AddOnViewModel.MarketplaceAddOnObject.Package.MoreInfoURL)
            {
                SelectedAddOnURL = i_AddOnViewModel.MarketplaceAddOnObject.Package.MoreInfoURL;
                UpdateInstallState(i_AddOnViewModel.MarketplaceAddOnObject.Package.InstallState, i_AddOnViewModel.MarketplaceAddOnObject.Package.PackageId);
                ViewState = eMarketplaceViewState.Loading;
            }
            else
            {
                ViewState = eMarketplaceViewState.AppView;
            }
        }

        /// <summary>
        /// Only Loading moves to AppView, so a late load-finished signal after the user navigated
        /// away does not pull the view back.
        /// </summary>
        private void CommandAppViewFinishedLoadingExecuted()
        {
            if (ViewState == eMarketplaceViewState.Loading)
            {
                ViewState = eMarketplaceViewState.AppView;
            }
        }

        /// <summary>
        /// Going back re-runs the category handler, which clears search and returns to MainView.
        /// </summary>
        private void CommandButtonBackClickedExecuted()
        {
            handleSelectedCategoryChanged();
        }

        /// <summary>
        /// Clicking the tab of the already selected category while in app view or search results
        /// goes back to its main view. Clicking any category tab dismisses a visible apps guidance
        /// layer. Parameters of other types are ignored.
        /// </summary>
        private void commandCategoryTabHeaderClickedExecuted(object param)
        {
            MarketPlaceAppsCategoryPageViewModel clickedCategory = param as MarketPlaceAppsCategoryPageViewModel;
            if (clickedCategory != null)
            {
                if (clickedCategory == SelectedCategoryViewModel && ViewState != eMarketplaceViewState.MainView)
                {
                    CommandButtonBackClickedExecuted();
                }

                if (ShowAppStoreGuidanceLayer)
                {
                    appstoreGuidanceLayerHandled();
                }
            }
        }

        /// <summary>
        /// Setting the property runs the tab-change handler through its callback.
        /// </summary>
        private void commandSwitchToAppsTabExecuted()
        {
            GamesAppsViewState = eGamesAppsViewState.AppsView;
        }

        private void commandSwitchToGamesTabExecuted()
        {
            GamesAppsViewState = eGamesAppsViewState.GamesView;
        }

        /// <summary>
        /// Tiles or list layout for the games view; no callback, only the binding reacts.
        /// </summary>
        private void commandSwitchToTilesViewExecuted(object i_Param)
        {
            GamesTilesListViewState = eGamesTilesListViewState.TilesView;
        }

        private void commandSwitchToListViewExecuted(object i_Param)
        {
            GamesTilesListViewState = eGamesTilesListViewState.ListView;
        }

        /// <summary>
        /// Switches to the apps tab and selects the TouchFox category. Selecting it may start a
        /// query through the selection callback. The app is selected now if the add-on list exists;
        /// otherwise it is selected once AddOnsViewModelsInitialized fires. If no such category
        /// exists, the method returns with the apps tab shown.
        /// </summary>
        public void GotoTouchFoxAppAsync(string i_AppId)
        {
            GamesAppsViewState = eGamesAppsViewState.AppsView;
            MarketPlaceAppsCategoryPageViewModel touchFoxCategory = CategoryViewModels.FirstOrDefault(item => item.ID == k_TouchFoxCategoryID);
            if (touchFoxCategory == null)
            {
                return;
            }

            SelectedCategoryViewModel = touchFoxCategory;
            m_PendingNavigationTouchFoxAppId = i_AppId;
            if (SelectedCategoryViewModel.AddOnsViewModels != null)
            {
                navigateToPendingTouchFoxAppId();
            }
            else
            {
                SelectedCategoryViewModel.AddOnsViewModelsInitialized += SelectedCategoryViewModel_AddOnsViewModelsInitialized;
            }
        }

        /// <summary>
        /// Detaches itself before navigating, so it handles at most one initialization.
        /// navigateToPendingTouchFoxAppId checks that TouchFox is still the selected category.
        /// </summary>
        private void SelectedCategoryViewModel_AddOnsViewModelsInitialized(object sender, EventArgs e)
        {
            SelectedCategoryViewModel.AddOnsViewModelsInitialized -= SelectedCategoryViewModel_AddOnsViewModelsInitialized;
            navigateToPendingTouchFoxAppId();
        }

        /// <summary>
        /// Returns early, discarding the pending ID, if there is none or the user has selected
        /// another category. Matching is by PackageId. The pending ID is cleared before selecting
        /// so the same navigation cannot run twice.
        /// </summary>
        private void navigateToPendingTouchFoxAppId()
        {
            if (m_PendingNavigationTouchFoxAppId == null || SelectedCategoryViewModel.ID != k_TouchFoxCategoryID)
            {
                m_PendingNavigationTouchFoxAppId = null;
                return;
            }

            AddOnViewModel pendingAddOnViewModel = SelectedCategoryViewModel.AddOnsViewModels.FirstOrDefault(item => item.MarketplaceAddOnObject.Package.PackageId == m_PendingNavigationTouchFoxAppId);
            m_PendingNavigationTouchFoxAppId = null;
            if (pendingAddOnViewModel != null)
            {
                selectAddOnViewModel(pendingAddOnViewModel);
            }
        }
        #endregion //Constructor

        #region Dependency
        /* -------------- Categories -------------- */
        public static readonly DependencyProperty CategoryViewModelsProperty = DependencyProperty.Register("CategoryViewModels", typeof(ObservableCollection<MarketPlaceAppsCategoryPageViewModel>), typeof(WindowMarketplaceViewModel));
        /// <summary>
        /// Apps category pages in display order: fixed categories first, then server categories.
        /// </summary>
        public ObservableCollection<MarketPlaceAppsCategoryPageViewModel> CategoryViewModels
        {
            get { return (ObservableCollection<MarketPlaceAppsCategoryPageViewModel>)GetValue(CategoryViewModelsProperty); }
            set { SetValue(CategoryViewModelsProperty, value); }
        }

        public static readonly DependencyProperty GamesCategoryViewModelsProperty = DependencyProperty.Register("GamesCategoryViewModels", typeof(ObservableCollection<MarketplaceGamesCategoryPageViewModel>), typeof(WindowMarketplaceViewModel));
        public ObservableCollection<MarketplaceGamesCategoryPageViewModel> GamesCategoryViewModels
        {
            get { return (ObservableCollection<MarketplaceGamesCategoryPageViewModel>)GetValue(GamesCategoryViewModelsProperty); }
            set { SetValue(GamesCategoryViewModelsProperty, value); }
        }

        public static readonly DependencyProperty SelectedCategoryViewModelProperty = DependencyProperty.Register("SelectedCategoryViewModel", typeof(MarketPlaceAppsCategoryPageViewModel), typeof(WindowMarketplaceViewModel), new PropertyMetadata(SelectedCategoryViewModel_Changed));
        /// <summary>
        /// Null while apps search results are shown, because handleSearchRequest clears it. Its
        /// callback runs the category handler only for non-null values.
        /// </summary>
        public MarketPlaceAppsCategoryPageViewModel SelectedCategoryViewModel
        {
            get { return (MarketPlaceAppsCategoryPageViewModel)GetValue(SelectedCategoryViewModelProperty); }
            set { SetValue(SelectedCategoryViewModelProperty, value); }
        }

        public static readonly DependencyProperty CommandTileOrAppClickedProperty = DependencyProperty.Register("CommandTileOrAppClicked", typeof(ICommand), typeof(WindowMarketplaceViewModel));
        public ICommand CommandTileOrAppClicked
        {
            get { return (ICommand)GetValue(CommandTileOrAppClickedProperty); }
            set { SetValue(CommandTileOrAppClickedProperty, value); }
        }

        public static readonly DependencyProperty ViewStateProperty = DependencyProperty.Register("ViewState", typeof(eMarketplaceViewState), typeof(WindowMarketplaceViewModel), new PropertyMetadata(ViewState_Changed));
        /// <summary>
        /// Apps sub-view. Its callback resets search on entering AppView and dismisses the apps
        /// guidance layer on any change.
        /// </summary>
        public eMarketplaceViewState ViewState
        {
            get { return (eMarketplaceViewState)GetValue(ViewStateProperty); }
            set { SetValue(ViewStateProperty, value); }
        }

        public static readonly DependencyProperty GamesAppsViewStateProperty = DependencyProperty.Register("GamesAppsViewState", typeof(eGamesAppsViewState), typeof(WindowMarketplaceViewModel), new PropertyMetadata(GamesAppsViewState_Changed));
        /// <summary>
        /// Active tab. Changes run handleGamesAppsViewStateChanged.
        /// </summary>
        public eGamesAppsViewState GamesAppsViewState
        {
            get { return (eGamesAppsViewState)GetValue(GamesAppsViewStateProperty); }
            set { SetValue(GamesAppsViewStateProperty, value); }
        }

        public static readonly DependencyProperty GamesTilesListViewStateProperty = DependencyProperty.Register("GamesTilesListViewState", typeof(eGamesTilesListViewState), typeof(WindowMarketplaceViewModel));
        public eGamesTilesListViewState GamesTilesListViewState
        {
            get { return (eGamesTilesListViewState)GetValue(GamesTilesListViewStateProperty); }
            set { SetValue(GamesTilesListViewStateProperty, value); }
        }
        /* -------------- Categories -------------- */

        /* -------------- AddOn GUI -------------- */
        public static readonly DependencyProperty SelectedAddOnViewModelProperty = DependencyProperty.Register("SelectedAddOnViewModel", typeof(AddOnViewModel), typeof(WindowMarketplaceViewModel));
        public AddOnViewModel SelectedAddOnViewModel
        {
            get { return (AddOnViewModel)GetValue(SelectedAddOnViewModelProperty); }
            set { SetValue(SelectedAddOnViewModelProperty, value); }
        }

        public static readonly DependencyProperty SelectedAddOnURLProperty = DependencyProperty.Register("SelectedAddOnURL", typeof(string), typeof(WindowMarketplaceViewModel));
        /// <summary>
        /// Address of the add-on details page. selectAddOnViewModel compares against it to decide
        /// whether the page must reload.
        /// </summary>
        public string SelectedAddOnURL
        {
            get { return (string)GetValue(SelectedAddOnURLProperty); }
            set { SetValue(SelectedAddOnURLProperty, value); }
        }

        public static readonly DependencyProperty CommandAddOnButtonInstallClickedProperty = DependencyProperty.Register("CommandAddOnButtonInstallClicked", typeof(ICommand), typeof(WindowMarketplaceViewModel));
        public ICommand CommandAddOnButtonInstallClicked
        {
            get { return (ICommand)GetValue(CommandAddOnButtonInstallClickedProperty); }
            set { SetValue(CommandAddOnButtonInstallClickedProperty, value); }
        }

        public static readonly DependencyProperty CommandAppViewFinishedLoadingProperty = DependencyProperty.Register("CommandAppViewFinishedLoading", typeof(ICommand), typeof(WindowMarketplaceViewModel));
        public ICommand CommandAppViewFinishedLoading
        {
            get { return (ICommand)GetValue(CommandAppViewFinishedLoadingProperty); }
            set { SetValue(CommandAppViewFinishedLoadingProperty, value); }
        }

        public static readonly DependencyProperty CommandButtonBackClickedProperty = DependencyProperty.Register("CommandButtonBackClicked", typeof(ICommand), typeof(WindowMarketplaceViewModel));
        public ICommand CommandButtonBackClicked
        {
            get { return (ICommand)GetValue(CommandButtonBackClickedProperty); }
            set { SetValue(CommandButtonBackClickedProperty, value); }
        }

        public static readonly DependencyProperty CommandCategoryTabHeaderClickedProperty = DependencyProperty.Register("CommandCategoryTabHeaderClicked", typeof(ICommand), typeof(WindowMarketplaceViewModel));
        public ICommand CommandCategoryTabHeaderClicked
        {
            get { return (ICommand)GetValue(CommandCategoryTabHeaderClickedProperty); }
            set { SetValue(CommandCategoryTabHeaderClickedProperty, value); }
        }

        public static readonly DependencyProperty CommandSearchBoxEntereKeyPressedProperty = DependencyProperty.Register("CommandSearchBoxEntereKeyPressed", typeof(ICommand), typeof(WindowMarketplaceViewModel));
        public ICommand CommandSearchBoxEntereKeyPressed
        {
            get { return (ICommand)GetValue(CommandSearchBoxEntereKeyPressedProperty); }
            set { SetValue(CommandSearchBoxEntereKeyPressedProperty, value); }
        }

        public static readonly DependencyProperty SearchBoxTextProperty = DependencyProperty.Register("SearchBoxText", typeof(string), typeof(WindowMarketplaceViewModel), new PropertyMetadata(SearchBoxText_Changed));
        /// <summary>
        /// Null clears the box without scheduling a search, because the callback ignores null. Any
        /// other value, the empty string included, restarts the debounce timer while search is
        /// enabled.
        /// </summary>
        public string SearchBoxText
        {
            get { return (string)GetValue(SearchBoxTextProperty); }
            set { SetValue(SearchBoxTextProperty, value); }
        }

        public static readonly DependencyProperty GamesStoreLastSearchTermProperty = DependencyProperty.Register("GamesStoreLastSearchTerm", typeof(string), typeof(WindowMarketplaceViewModel));
        /// <summary>
        /// Last search term applied in the games tab, restored into the box on re-entering it.
        /// filterMyGames reads SearchBoxText, not this property.
        /// </summary>
        public string GamesStoreLastSearchTerm
        {
            get { return (string)GetValue(GamesStoreLastSearchTermProperty); }
            set { SetValue(GamesStoreLastSearchTermProperty, value); }
        }

        public static readonly DependencyProperty CommandSwitchToAppsTabProperty = DependencyProperty.Register("CommandSwitchToAppsTab", typeof(ICommand), typeof(WindowMarketplaceViewModel));
        public ICommand CommandSwitchToAppsTab
        {
            get { return (ICommand)GetValue(CommandSwitchToAppsTabProperty); }
            set { SetValue(CommandSwitchToAppsTabProperty, value); }
        }

        public static readonly DependencyProperty CommandSwitchToGamesTabProperty = DependencyProperty.Register("CommandSwitchToGamesTab", typeof(ICommand), typeof(WindowMarketplaceViewModel));
        public ICommand CommandSwitchToGamesTab
        {
            get { return (ICommand)GetValue(CommandSwitchToGamesTabProperty); }
            set { SetValue(CommandSwitchToGamesTabProperty, value); }
        }

        public static readonly DependencyProperty CommandSwitchToTilesViewProperty = DependencyProperty.Register("CommandSwitchToTilesView", typeof(ICommand), typeof(WindowMarketplaceViewModel));
        public ICommand CommandSwitchToTilesView
        {
            get { return (ICommand)GetValue(CommandSwitchToTilesViewProperty); }
            set { SetValue(CommandSwitchToTilesViewProperty, value); }
        }

        public static readonly DependencyProperty CommandSwitchToListViewProperty = DependencyProperty.Register("CommandSwitchToListView", typeof(ICommand), typeof(WindowMarketplaceViewModel));
        public ICommand CommandSwitchToListView
        {
            get { return (ICommand)GetValue(CommandSwitchToListViewProperty); }
            set { SetValue(CommandSwitchToListViewProperty, value); }
        }

        public static readonly DependencyProperty SearchResultsViewModelProperty = DependencyProperty.Register("SearchResultsViewModel", typeof(MarketplaceSearchResultsViewModel), typeof(WindowMarketplaceViewModel));
        /// <summary>
        /// A new instance is created for each non-empty apps search.
        /// </summary>
        public MarketplaceSearchResultsViewModel SearchResultsViewModel
        {
            get { return (MarketplaceSearchResultsViewModel)GetValue(SearchResultsViewModelProperty); }
            set { SetValue(SearchResultsViewModelProperty, value); }
        }

        /// <summary>
        /// Acts only when the apps page is connected and the event is for the selected package. It
        /// runs a fixed aliasing script, then sets the enum name as the widget state and the touch
        /// support flag, then asks the page to refresh its install button.
        /// </summary>
        public void UpdateInstallState(eInstallState i_InstallState, string i_PackageId)
        {
            if (m_MarketplaceAPI != null && SelectedAddOnViewModel != null && SelectedAddOnViewModel.MarketplaceAddOnObject.Package.PackageId == i_PackageId)
            {
                m_MarketplaceAPI.ExecuteJavascript("IxneviaMarketplace = _IxneviaMarketplace;");
                m_MarketplaceAPI.widgetState = i_InstallState.ToString();
                m_MarketplaceAPI.IsTouchSupported = TCManager.DoesSystemSupportTC();
                m_MarketplaceAPI.ExecuteJavascript("refreshInstallButton();");
            }
        }
        /* -------------- AddOn GUI -------------- */

        /* -------------- Redeem App Flow -------------- */
        public static readonly DependencyProperty ShowRedeemAppFlowProperty = DependencyProperty.Register("ShowRedeemAppFlow", typeof(bool), typeof(WindowMarketplaceViewModel), new PropertyMetadata(false, ShowRedeemAppFlowChangedCallback));
        /// <summary>
        /// Derived from RedeemAppFlowState by its callback. Becoming false clears the entered code
        /// and the error text.
        /// </summary>
        public bool ShowRedeemAppFlow
        {
            get { return (bool)GetValue(ShowRedeemAppFlowProperty); }
            set { SetValue(ShowRedeemAppFlowProperty, value); }
        }

        /// <summary>
        /// Only the hide transition does anything, so codes are kept while the panel stays open.
        /// </summary>
        private static void ShowRedeemAppFlowChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowMarketplaceViewModel me = (WindowMarketplaceViewModel)d;
            bool showRedeemAppFlow = (bool)e.NewValue;
            if (!showRedeemAppFlow)
            {
                me.resetRedeemCode();
            }
        }

        /// <summary>
        /// Redeem flow position, NotInFlow by default.
        /// </summary>
        public static readonly DependencyProperty RedeemAppFlowStateProperty = DependencyProperty.Register("RedeemAppFlowState", typeof(eRedeemAppFlowState), typeof(WindowMarketplaceViewModel), new PropertyMetadata(eRedeemAppFlowState.NotInFlow, RedeemAppFlowStateChangedCallback));
        public eRedeemAppFlowState RedeemAppFlowState
        {
            get { return (eRedeemAppFlowState)GetValue(RedeemAppFlowStateProperty); }
            set { SetValue(RedeemAppFlowStateProperty, value); }
        }

        /// <summary>
        /// The panel is shown for InputCode, CheckingCode and Redeemed, and hidden for NotInFlow
        /// and PendingLogin, where the login box is shown instead. Example: going from Redeemed to
        /// NotInFlow hides the panel, which clears the code.
        /// </summary>
        private static void RedeemAppFlowStateChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            eRedeemAppFlowState value = (eRedeemAppFlowState)e.NewValue;
            ((WindowMarketplaceViewModel)d).ShowRedeemAppFlow = value != eRedeemAppFlowState.NotInFlow && value != eRedeemAppFlowState.PendingLogin;
        }

        public static readonly DependencyProperty CodeToRedeemProperty = DependencyProperty.Register("CodeToRedeem", typeof(string), typeof(WindowMarketplaceViewModel));
        public string CodeToRedeem
        {
            get { return (string)GetValue(CodeToRedeemProperty); }
            set { SetValue(CodeToRedeemProperty, value); }
        }

        /// <summary>
        /// Error text under the code box. Starts empty and is cleared whenever the panel hides.
        /// </summary>
        public static readonly DependencyProperty RedeemErrorContentProperty = DependencyProperty.Register("RedeemErrorContent", typeof(string), typeof(WindowMarketplaceViewModel), new PropertyMetadata(string.Empty));
        public string RedeemErrorContent
        {
            get { return (string)GetValue(RedeemErrorContentProperty); }
            set { SetValue(RedeemErrorContentProperty, value); }
        }

        public static readonly DependencyProperty RedeemedAppViewModelProperty = DependencyProperty.Register("RedeemedAppViewModel", typeof(AddOnViewModel), typeof(WindowMarketplaceViewModel));
        /// <summary>
        /// Add-on resolved from a valid code. The install and launch commands use it.
        /// </summary>
        public AddOnViewModel RedeemedAppViewModel
        {
            get { return (AddOnViewModel)GetValue(RedeemedAppViewModelProperty); }
            set { SetValue(RedeemedAppViewModelProperty, value); }
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public ICommand CommandStartRedeemFlow
        {
            get
            {
                if (m_CommandStartRedeemFlow == null)
                {
                    m_CommandStartRedeemFlow = new RelayCommand(startRedeemFlow);
                }

                return m_CommandStartRedeemFlow;
            }
        }

        /// <summary>
        /// A logged-in user goes straight to code entry. Otherwise the flow waits in PendingLogin
        /// and the login box opens with an explanatory note. onLoginBoxClosed continues the flow
        /// once the box closes.
        /// </summary>
        private void startRedeemFlow()
        {
            if (LoginState == eViewLoginState.LoggedIn)
            {
                RedeemAppFlowState = eRedeemAppFlowState.InputCode;
            }
            else
            {
                RedeemAppFlowState = eRedeemAppFlowState.PendingLogin;
                PreLoginComment = "To redeem an app, you must first...";
                ShowLoginBox = true;
            }
        }

        public ICommand CommandCloseRedeemFlow
        {
            get
            {
                if (m_CommandCloseRedeemFlow == null)
                {
                    m_CommandCloseRedeemFlow = new RelayCommand(closeRedeemFlow);
                }

                return m_CommandCloseRedeemFlow;
            }
        }

        /// <summary>
        /// Ending the flow hides the panel through the state callback, which also clears the code.
        /// Leaving the apps tab calls this too.
        /// </summary>
        private void closeRedeemFlow()
        {
            RedeemAppFlowState = eRedeemAppFlowState.NotInFlow;
        }

        public ICommand CommandRedeemCode
        {
            get
            {
                if (m_CommandRedeemCode == null)
                {
                    m_CommandRedeemCode = new RelayCommand(redeemCode);
                }

                return m_CommandRedeemCode;
            }
        }

        /// <summary>
        /// An empty or null code shows an error without contacting the server. Otherwise the state
        /// becomes CheckingCode, which keeps the panel visible, and the code is sent. Each outcome
        /// reported by the callback sets the error text and returns to InputCode, except a valid
        /// code whose add-on is found, which ends in Redeemed.
        /// </summary>
        private void redeemCode()
        {
            if (string.IsNullOrEmpty(CodeToRedeem))
            {
                RedeemErrorContent = "Please enter a valid code";
            }
            else
            {
                RedeemAppFlowState = eRedeemAppFlowState.CheckingCode;
                LoginSession.Instance.AppsManager.RedeemCodeAsync(
                    CodeToRedeem, i_result =>
                {
                    // A failed request is reported as the server not responding, whatever the
                    // cause.
                    if (i_result.Result == eAPIResult.Success)
                    {
                        switch (i_result.Status)
                        {
                            case eRedeemResultStatus.Valid:
                                // The redeem service returns an old-style app ID. Only IDs present
                                // in the old-to-new mapping can be resolved to a package; others
                                // are reported as unknown.
                                if (ODKv2ExtensionDataManager.OldToNewPackageIdMapping.ContainsKey(i_result.AppID))
                                {
                                    CreateAddOnViewModelForDockInstallationAsync(
                                        ODKv2ExtensionDataManager.OldToNewPackageIdMapping[i_result.AppID],
                                        (i_AddOnViewModel, i_State, i_Failed, i_Data) =>
                                        {
                                            // Success path: stores the add-on and moves to
                                            // Redeemed, where install and launch become available.
                                            RedeemedAppViewModel = i_AddOnViewModel;
                                            RedeemAppFlowState = eRedeemAppFlowState.Redeemed;
                                        },
                                        null,
                                        (sender, arg) =>
                                        {
                                            // An empty add-on lookup is reported the same way as
                                            // an invalid code.
                                            RedeemErrorContent = "Please enter a valid code";
                                            RedeemAppFlowState = eRedeemAppFlowState.InputCode;
                                        });
                                }
                                else
                                {
                                    RedeemErrorContent = "Unknowen app";
                                    RedeemAppFlowState = eRedeemAppFlowState.InputCode;
                                }
                                break;
                            case eRedeemResultStatus.MaxUseExceeded:
                                RedeemErrorContent = "Unable to redeem, you have reached the maximum amount of used devices";
                                RedeemAppFlowState = eRedeemAppFlowState.InputCode;
                                break;
                            case eRedeemResultStatus.InvalidCode:
                                RedeemErrorContent = "Please enter a valid code";
                                RedeemAppFlowState = eRedeemAppFlowState.InputCode;
                                break;
                            case eRedeemResultStatus.AlreadyRedeemed:
                                RedeemErrorContent = "This code has already been redeemed";
                                RedeemAppFlowState = eRedeemAppFlowState.InputCode;
                                break;
                        }
                    }
                    else
                    {
                        RedeemErrorContent = "The server is not responding, please try again later";
                        RedeemAppFlowState = eRedeemAppFlowState.InputCode;
                    }
                }); 
            }
        }

        public ICommand CommandInstallRedeemedApp
        {
            get
            {
                if (m_CommandInstallRedeemedApp == null)
                {
                    m_CommandInstallRedeemedApp = new RelayCommand(installRedeemedApp);
                }

                return m_CommandInstallRedeemedApp;
            }
        }

        /// <summary>
        /// Installs through the manager, then ends the flow, which clears the code.
        /// </summary>
        private void installRedeemedApp()
        {
            m_MarketplaceManager.InstallAddOn(RedeemedAppViewModel);

            closeRedeemFlow();
        }

        public ICommand CommandLaunchRedeemedApp
        {
            get
            {
                if (m_CommandLaunchRedeemedApp == null)
                {
                    m_CommandLaunchRedeemedApp = new RelayCommand(launchRedeemedApp);
                }

                return m_CommandLaunchRedeemedApp;
            }
        }

        /// <summary>
        /// Launches through the manager and ends the flow just like installing.
        /// </summary>
        private void launchRedeemedApp()
        {
            m_MarketplaceManager.LaunchAddOn(RedeemedAppViewModel);

            closeRedeemFlow();
        }

        /// <summary>
        /// Runs whenever ShowLoginBox turns false. A pending redeem continues to code entry only if
        /// the user is now logged in. Any other state, an open code-entry panel included, ends the
        /// flow.
        /// </summary>
        private void onLoginBoxClosed()
        {
            if (RedeemAppFlowState == eRedeemAppFlowState.PendingLogin &&
                LoginState == eViewLoginState.LoggedIn)
            {
                RedeemAppFlowState = eRedeemAppFlowState.InputCode;
            }
            else
            {
                RedeemAppFlowState = eRedeemAppFlowState.NotInFlow;
            }
        }

        /// <summary>
        /// Called when the redeem panel hides, so the next redeem starts blank.
        /// </summary>
        private void resetRedeemCode()
        {
            RedeemErrorContent = string.Empty;
            CodeToRedeem = string.Empty;
        }
        /* -------------- Redeem App Flow -------------- */

        /* -------------- Search -------------- */
        private void initializeSearchTimer()
        {
            // Debounce of 200 ms. Each keystroke restarts the timer, so the search runs 200 ms
            // after the last change. onSearchTimerElapssed moves the work to the dispatcher before
            // touching dependency properties.
            m_SearchTimer = new ExtendedTimer();
            m_SearchTimer.IntervalMilli = 200;
            m_SearchTimer.OnTimer = (sender, e) =>
                {
                   onSearchTimerElapssed();
                };
        }

        /// <summary>
        /// True by default. Turned off briefly while text is restored programmatically, and kept
        /// off in the games tab outside an operational My Games view.
        /// </summary>
        public static readonly DependencyProperty SearchEnabledProperty = DependencyProperty.Register("SearchEnabled", typeof(bool), typeof(WindowMarketplaceViewModel), new PropertyMetadata(true));
        public bool SearchEnabled
        {
            get { return (bool)GetValue(SearchEnabledProperty); }
            set { SetValue(SearchEnabledProperty, value); }
        }

        public static readonly DependencyProperty SelectedGamesCategoryViewModelProperty = DependencyProperty.Register("SelectedGamesCategoryViewModel", typeof(MarketplaceGamesCategoryPageViewModel), typeof(WindowMarketplaceViewModel), new PropertyMetadata(SelectedGamesCategoryViewModel_Changed));
        /// <summary>
        /// Selected games category page. Changes run handleSelectedGamesCategoryChanged, which also
        /// tells the web games store.
        /// </summary>
        public MarketplaceGamesCategoryPageViewModel SelectedGamesCategoryViewModel
        {
            get { return (MarketplaceGamesCategoryPageViewModel)GetValue(SelectedGamesCategoryViewModelProperty); }
            set { SetValue(SelectedGamesCategoryViewModelProperty, value); }
        }

        /// <summary>
        /// Enter searches at once without waiting for the timer. The parameter is ignored and the
        /// current SearchBoxText is used.
        /// </summary>
        private void commandSearchBoxEntereKeyPressedExecuted(object i_SearchText)
        {
            onSearchTimerElapssed();
        }

        /// <summary>
        /// Stops the timer so it does not fire again, then queues the search on the dispatcher. The
        /// text is read when the queued action runs, not when the timer fired.
        /// </summary>
        private void onSearchTimerElapssed()
        {
            m_SearchTimer.Stop();

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                handleSearchRequest(SearchBoxText);
            }));            
        }

        /// <summary>
        /// In apps, a non-empty term queries the server and shows results; an empty string restores
        /// the category selected before the search; null only records itself as the last search. In
        /// games, a non-empty term moves to My Games; the term is stored and the filter reapplied.
        /// Example: typing a term, then deleting it all, returns to the category shown before.
        /// </summary>
        private void handleSearchRequest(string i_SearchText)
        {
            if (GamesAppsViewState == eGamesAppsViewState.AppsView)
            {
                m_AppsStoreLastSearch = i_SearchText;

                if (!string.IsNullOrEmpty(i_SearchText))
                {
                    MarketplacePackageQueryResult packageQueryresult = marketplaceService.QuerySearch(i_SearchText);
                    SearchResultsViewModel = new MarketplaceSearchResultsViewModel(this) { PackageQueryResult = packageQueryresult, SearchText = i_SearchText };
                    // During results the selection is null, so a second search keeps the category
                    // remembered by the first one.
                    m_SelectedAppstoreCategoryBeforeSearch = SelectedCategoryViewModel != null ? SelectedCategoryViewModel : m_SelectedAppstoreCategoryBeforeSearch;
                    // The selection callback ignores null, so clearing it does not reset the view.
                    SelectedCategoryViewModel = null;
                    ViewState = eMarketplaceViewState.SearchResultsView;
                }
                else if (i_SearchText != null)
                {
                    SelectedCategoryViewModel = m_SelectedAppstoreCategoryBeforeSearch;
                    handleSelectedCategoryChanged();
                }
            }
            else if (GamesAppsViewState == eGamesAppsViewState.GamesView)
            {
                if (!string.IsNullOrEmpty(i_SearchText))
                {
                    // Only My Games is filtered locally, so searching from another games category
                    // moves there first.
                    SwitchToGameCategoryByID(MarketPlaceBaseCategoryPageViewModel.s_CatgoryID_Games_MyGames);
                }

                GamesStoreLastSearchTerm = i_SearchText;

                // filterMyGames reads SearchBoxText, so the view must refresh to apply the new
                // text. An empty result switches the stats button off.
                InstalledGamesViewModelsCollectionViewSource.View.Refresh();
                if (InstalledGamesViewModelsCollectionViewSource.View.IsEmpty)
                {
                    computeGameStatsButtonDisplayState(eGameStatsButtonStateChangeTrigger.StatsNotRelevantInSelectedView);
                }
                else
                {
                    computeGameStatsButtonDisplayState(eGameStatsButtonStateChangeTrigger.SelectedCategoryChanged);
                }
            }
        }

        /// <summary>
        /// Null is ignored so programmatic clears never schedule a search.
        /// </summary>
        private static void SearchBoxText_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                WindowMarketplaceViewModel me = d as WindowMarketplaceViewModel;
                me.handleSearchBoxTextChanged();
            }
        }

        /// <summary>
        /// Restarting rather than starting means only the last of a burst of keystrokes leads to a
        /// search.
        /// </summary>
        private void handleSearchBoxTextChanged()
        {
            if (SearchEnabled)
            {
                m_SearchTimer.RestartIn();
            }
        }

        /// <summary>
        /// In apps, the flag is set directly. In games, disabling always works, but enabling works
        /// only when My Games is selected and operational; otherwise the current value is kept.
        /// Example: enabling while Featured games is selected leaves search off if it was off.
        /// </summary>
        private void toggleSearchEnabled(bool i_EnableSearch)
        {
            if (GamesAppsViewState == eGamesAppsViewState.AppsView)
            {
                SearchEnabled = i_EnableSearch;
            }
            else if (GamesAppsViewState == eGamesAppsViewState.GamesView)
            {
                if (!i_EnableSearch)
                {
                    SearchEnabled = false;
                }
                else if (MyGamesViewState == eMyGamesViewState.Operational
                    && SelectedGamesCategoryViewModel != null && SelectedGamesCategoryViewModel.ID == MarketPlaceBaseCategoryPageViewModel.s_CatgoryID_Games_MyGames)
                {
                    SearchEnabled = true;
                }
            }
        }
        /* -------------- Search -------------- */
        #endregion //Dependency

        #region Others
        private MarketplaceService marketplaceService { get { return LoginSession.Instance.MarketplaceService; } }

        #region API
        /// <summary>
        /// Stores both page bridges. Nothing is sent to them at this point. A category requested
        /// earlier is sent once the games page reports its first state through SetGamesStoreState.
        /// </summary>
        internal void ConnectAPIs(IxneviaMarketplace i_MarketplaceAPI, IxneviaGamesStore i_GamesStoreAPI)
        {
            m_MarketplaceAPI = i_MarketplaceAPI;
            m_GamesStoreAPI = i_GamesStoreAPI;
        }

        /// <summary>
        /// Updated by SetGamesStoreState. While NotInitialized, changeGamesCategory caches requests
        /// instead of sending them.
        /// </summary>
        public eWebGamesStoreState WebGamesStoreState { get; set; }
        /// <summary>
        /// Holds one category ID; a newer request replaces an older one.
        /// </summary>
        public string LastRequestedGamesCategory { get; set; } //cache for when browser is not loaded yet

        public event System.EventHandler RefreshGameStoreWebBrowser;
        #endregion //API

        #region Games Tab
        /// <summary>
        /// Subscribes to installed-game changes, starts the stats timer and builds the My Games
        /// list.
        /// </summary>
        private void initializeGamesTab()
        {
            LoginSession.Instance.GamesManager.InstalledGameAddedOrUpdated += GamesManager_InstalledGameAddedOrUpdated;
            
            // The timer starts now whichever tab is shown. Its first tick comes five minutes
            // later.
            initializeStatsTimer();

            initializeMyGames();
        }

        private void initializeStatsTimer()
        {
            m_GamesViewStatsTimer = new DispatcherTimer();
            m_GamesViewStatsTimer.Interval = TimeSpan.FromMinutes(5);
            m_GamesViewStatsTimer.Tick += m_GamesViewStatsTimer_Tick;
            m_GamesViewStatsTimer.Start();
        }

        /// <summary>
        /// The collection view wraps InstalledGamesViewModels and carries the search filter and
        /// sorting. Games from settings are loaded at once. During construction no games category
        /// is selected yet, so the detection branch cannot run then. Detection is left to
        /// onEnterViewState and handleSelectedGamesCategoryChanged.
        /// </summary>
        private void initializeMyGames()
        {
            InstalledGamesViewModels = new ObservableCollection<InstalledGameInfoViewModel>();
            InstalledGamesViewModelsCollectionViewSource = new CollectionViewSource();
            InstalledGamesViewModelsCollectionViewSource.Source = InstalledGamesViewModels;
            InstalledGamesViewModelsCollectionViewSource.View.Filter = filterMyGames;

            if (SettingsBL.StaticGeneral.InstalledGames.Value.Any())
            {
                populateInstalledGamesVM();
            }
            else if (GamesAppsViewState == eGamesAppsViewState.GamesView
                && SelectedGamesCategoryViewModel != null && SelectedGamesCategoryViewModel.ID == MarketPlaceBaseCategoryPageViewModel.s_CatgoryID_Games_MyGames)
            {
                if (!m_DetectionForInstalledGamesRanInThisSession)
                {
                    detectInstalledGames();
                }
            }
        }

        /// <summary>
        /// Rebuilds the list from settings, skipping entries whose game info is unknown to the
        /// games manager. Clearing first drops all per-game stats. The fetch that follows restores
        /// them when connected.
        /// </summary>
        private void populateInstalledGamesVM()
        {
            InstalledGamesViewModels.Clear();
            GameInfo gameInfo;
            InstalledGameInfoViewModel installedGameInfoViewModel;
            foreach (InstalledGameInfo installedGameInfo in SettingsBL.StaticGeneral.InstalledGames.Value)
            {
                gameInfo = LoginSession.Instance.GamesManager.GetGameInfoByID(installedGameInfo.GameInfoID);
                if (gameInfo != null)
                {
                    installedGameInfoViewModel = new InstalledGameInfoViewModel(installedGameInfo);
                    // Uses the game's desktop icon, or a default icon when there is none.
                    installedGameInfoViewModel.Icon = GameShortcutsManager.GetGameDesktopIconOrDefaultIconIfNull(gameInfo);
                    InstalledGamesViewModels.Add(installedGameInfoViewModel);
                }
            }

            // Only runs when the list is non-empty and chat is connected.
            getMyGamesAndGamestoreStatsFromServer();

            // Dock flags are restored after the rebuild because new row objects start without
            // them.
            initializeMyGamesDockShortcutsState();

            InstalledGamesViewModelsCollectionViewSource.View.Refresh();
        }

        /// <summary>
        /// Case-insensitive substring match on Title after lowercasing both sides. A null or empty
        /// search shows every game. Example: "race" matches "Sky Racers".
        /// </summary>
        private bool filterMyGames(object obj)
        {
            InstalledGameInfoViewModel iginViewModel = (InstalledGameInfoViewModel)obj;
            if (string.IsNullOrEmpty(SearchBoxText))
            {
                return true;
            }
            else
            {
                return iginViewModel.Title.ToLower().Contains(SearchBoxText.ToLower());
            }
        }

        /// <summary>
        /// Clears both stored terms to empty strings. Hides the login box, which through its
        /// callback also ends any redeem flow. Resets web category readiness so the next opening
        /// shows loading indications again.
        /// </summary>
        internal void ResetForClosing()
        {
            GamesStoreLastSearchTerm = "";
            m_AppsStoreLastSearch = "";
            ShowLoginBox = false;

            ResetIsContentReadyForGamesCategories();
        }

        /// <summary>
        /// Marks every web category as not ready; My Games keeps its local content.
        /// WebGamesStoreState returns to NotInitialized, so category changes are cached until the
        /// games page reports a state again.
        /// </summary>
        public void ResetIsContentReadyForGamesCategories()
        {
            WebGamesStoreState = eWebGamesStoreState.NotInitialized;
            foreach (MarketplaceGamesCategoryPageViewModel gameCategoryPageVM in GamesCategoryViewModels)
            {
                if (gameCategoryPageVM.ID != MarketPlaceBaseCategoryPageViewModel.s_CatgoryID_Games_MyGames)
                {
                    gameCategoryPageVM.IsContentReady = false;
                }
            }
        }

        /// <summary>
        /// Applies the saved column and direction to the view, then mirrors them on the column
        /// headers.
        /// </summary>
        public void LoadMyGamesSortDescriptionsFromSettings()
        {
            string columnToSortBy = SettingsBL.StaticGeneral.MyGamesLastColumnToSortBy;
            ListSortDirection columnSortDirection = SettingsBL.StaticGeneral.MyGamesLastColumnSortDirection;

            addSortingDescriptionToMyGamesView(columnToSortBy, columnSortDirection);
            updateMyGamesViewSortingIndicationOnHeaders();
        }

        /// <summary>
        /// Mirrors only the first sort description on the headers; the secondary Title sort has no
        /// indicator. With no sort descriptions the headers are left as they are.
        /// </summary>
        public void updateMyGamesViewSortingIndicationOnHeaders()
        {
            if (InstalledGamesViewModelsCollectionViewSource.View.SortDescriptions != null
                && InstalledGamesViewModelsCollectionViewSource.View.SortDescriptions.Count >= 1)
            {
                SortDescription sortDescription = InstalledGamesViewModelsCollectionViewSource.View.SortDescriptions[0];
                resetMyGamesViewSortingIndicationOnHeaders();
                MyGamesColumnToSortBy = sortDescription.PropertyName;
                MyGamesColumnSortDirection = sortDescription.Direction;
            }
        }

        /// <summary>
        /// Clears, then adds the chosen column. Title ascending is added as a tiebreaker unless
        /// Title is the chosen column. Example: LastPlayed descending gives [LastPlayed desc, Title
        /// asc]. Errors, such as an unusable column name, are logged and not rethrown.
        /// </summary>
        private void addSortingDescriptionToMyGamesView(string i_ColumnToSortBy, ListSortDirection i_ListSortDirection)
        {
            try
            {
                InstalledGamesViewModelsCollectionViewSource.View.SortDescriptions.Clear();
                InstalledGamesViewModelsCollectionViewSource.View.SortDescriptions.Add(new SortDescription(i_ColumnToSortBy, i_ListSortDirection));
                if (i_ColumnToSortBy != "Title")
                {
                    InstalledGamesViewModelsCollectionViewSource.View.SortDescriptions.Add(new SortDescription("Title", ListSortDirection.Ascending));
                }
            }
            catch (Exception ex)
            {
                s_Logger.HandleCatch(ex, "Unable to addSortingDescriptionToMyGamesView", false);
            }
        }

        private void resetMyGamesViewSortingIndicationOnHeaders()
        {
            MyGamesColumnToSortBy = null;
            MyGamesColumnSortDirection = null;
        }

        /// <summary>
        /// Clicking the column already sorted toggles it: Ascending becomes Descending, and
        /// Descending or null becomes Ascending. Clicking a different column uses that column's
        /// default direction. Example: clicking Title twice from unsorted gives its default, then
        /// the reverse.
        /// </summary>
        public void MyGamesDataGrid_SortingEventFired(string i_ColumnToSortBy, ListSortDirection? i_ColumnCurrentSortDirection, ListSortDirection i_ColumnDefaultSortDirection)
        {
            ListSortDirection columnSortDirection = MyGamesColumnToSortBy == i_ColumnToSortBy ?
                                                        i_ColumnCurrentSortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending : i_ColumnDefaultSortDirection;

            addSortingDescriptionToMyGamesView(i_ColumnToSortBy, columnSortDirection);
            updateMyGamesViewSortingIndicationOnHeaders();
        }

        /// <summary>
        /// The column is saved even when null. A null direction leaves the saved direction as it
        /// was.
        /// </summary>
        public void SaveMyGamesSortDescriptionsToSettings()
        {
            SettingsBL.StaticGeneral.MyGamesLastColumnToSortBy.Value = MyGamesColumnToSortBy;

            if (MyGamesColumnSortDirection != null)
            {
                SettingsBL.StaticGeneral.MyGamesLastColumnSortDirection.Value = MyGamesColumnSortDirection.Value;
            }
            SettingsBL.StaticGeneral.SaveAsync();
        }

        /// <summary>
        /// Unknown IDs are ignored. Choosing the already selected category does not run the change
        /// handler again.
        /// </summary>
        public void SwitchToGameCategoryByID(string i_CategoryID)
        {
            MarketplaceGamesCategoryPageViewModel targetGamesCategory = GamesCategoryViewModels.FirstOrDefault(vm => vm.ID == i_CategoryID);
            if (targetGamesCategory != null)
            {
                SelectedGamesCategoryViewModel = targetGamesCategory;
            }
        }

        /// <summary>
        /// Operational when settings hold any installed game, NoInstalledGames otherwise. The
        /// MyGamesViewState callback then updates the stats button.
        /// </summary>
        public void SwitchToOperationalOrNoGamesViewState()
        {
            bool doInstalledGamesExist = SettingsBL.StaticGeneral.InstalledGames.Value != null && SettingsBL.StaticGeneral.InstalledGames.Value.Count > 0;
            MyGamesViewState = (doInstalledGamesExist) ? eMyGamesViewState.Operational : eMyGamesViewState.NoInstalledGames;
        }

        /// <summary>
        /// Forwards to handleSelectedGamesCategoryChanged, which also handles the null case.
        /// </summary>
        private static void SelectedGamesCategoryViewModel_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowMarketplaceViewModel me = d as WindowMarketplaceViewModel;
            if (me != null)
            {
                me.handleSelectedGamesCategoryChanged();
            }
        }

        /// <summary>
        /// Readiness is read before the page is told to switch. Web categories clear search,
        /// disable it in the games tab and show loading if not ready. My Games builds its list if
        /// empty, enables search, hides loading at once and may start detection. The stats button
        /// is then recomputed. Any category except Featured dismisses a visible games guidance
        /// layer.
        /// </summary>
        private void handleSelectedGamesCategoryChanged()
        {
            if (SelectedGamesCategoryViewModel != null)
            {
                bool shouldShowLoadingIndication = !SelectedGamesCategoryViewModel.IsContentReady;

                changeGamesCategory(SelectedGamesCategoryViewModel.ID);

                if (SelectedGamesCategoryViewModel.ID != MarketPlaceBaseCategoryPageViewModel.s_CatgoryID_Games_MyGames)
                {
                    if (GamesAppsViewState == eGamesAppsViewState.GamesView)//also happens when switching from MyGames
                    {
                        SearchBoxText = null;
                        toggleSearchEnabled(false);
                        handleSearchRequest(SearchBoxText);
                    }
                    // Even when content is ready this goes through the enforcer. A loading
                    // indication left from the previous category therefore still ends no earlier
                    // than the minimum time.
                    changeGamesViewLoadingIndicationWithMinimumTime(shouldShowLoadingIndication);
                }
                else //My Games
                {
                    if (!InstalledGamesViewModels.Any())
                    {
                        populateInstalledGamesVM();
                    }

                    toggleSearchEnabled(true);
                    // The override hides loading immediately because My Games content is local.
                    changeGamesViewLoadingIndicationWithMinimumTime(shouldShowLoadingIndication, true);

                    bool doInstalledGamesExist = SettingsBL.StaticGeneral.InstalledGames.Value.Any();
                    // Detects only in the games tab, once per instance, and only when settings
                    // list no installed games.
                    if (GamesAppsViewState == eGamesAppsViewState.GamesView && !m_DetectionForInstalledGamesRanInThisSession && !doInstalledGamesExist)
                    {
                        detectInstalledGames();
                    }
                }

                computeGameStatsButtonDisplayState(eGameStatsButtonStateChangeTrigger.SelectedCategoryChanged);

                if (SelectedGamesCategoryViewModel.ID != MarketPlaceBaseCategoryPageViewModel.s_CatgoryID_Games_Featured
                    && ShowGamesStoreGuidanceLayer)
                {
                    GamesStoreGuidanceLayerHandled();
                }
            }
        }

        /// <summary>
        /// Before ConnectAPIs, or while the page has not reported a state, the ID is cached and
        /// sent later by SetGamesStoreState. Only the latest request survives.
        /// </summary>
        private void changeGamesCategory(string i_CategoryId)
        {
            if (m_GamesStoreAPI != null && WebGamesStoreState != eWebGamesStoreState.NotInitialized)
            {
                m_GamesStoreAPI.ExecuteMethod("changeGamesCategory", i_CategoryId);
            }
            else
            {
                LastRequestedGamesCategory = i_CategoryId;
            }
        }

        /// <summary>
        /// A pending delayed hide is discarded first, so the latest request decides. Turning on
        /// records the reference time and shows the indication. Turning off with the override hides
        /// it at once. Without the override, the hide is handed to the enforcer with its one-second
        /// minimum.
        /// </summary>
        private void changeGamesViewLoadingIndicationWithMinimumTime(bool i_IsLoading, bool i_OverrideMinimumLoadingTime)
        {
            m_MinimumGamesViewLoadingTimeEnforcer.DisposePendingAction();

            if (i_IsLoading)
            {
                m_MinimumGamesViewLoadingTimeEnforcer.SetCurrentTimeAsReferencePoint();
                ShowGamesViewLoadingIndication = true;
            }
            else if (i_OverrideMinimumLoadingTime)
            {
                stopGamesViewLoadingIndication();
            }
            else
            {
                m_MinimumGamesViewLoadingTimeEnforcer.executeTimedAction(stopGamesViewLoadingIndication);
            }
        }

        /// <summary>
        /// Every change of the loading indication recomputes the stats button: DelayedOff while
        /// loading, DelayedOn after.
        /// </summary>
        private static void handleGamesViewLoadingIndication_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowMarketplaceViewModel me = d as WindowMarketplaceViewModel;
            me.computeGameStatsButtonDisplayState(eGameStatsButtonStateChangeTrigger.LoadingIndicationChanged);
        }

        /// <summary>
        /// Turning off without the override goes through the minimum-time rule.
        /// </summary>
        private void changeGamesViewLoadingIndicationWithMinimumTime(bool i_IsLoading)
        {
            changeGamesViewLoadingIndicationWithMinimumTime(i_IsLoading, false);
        }

        private void stopGamesViewLoadingIndication()
        {
            ShowGamesViewLoadingIndication = false;
        }

        /// <summary>
        /// Periodic refresh. Halves still in flight are skipped.
        /// </summary>
        private void m_GamesViewStatsTimer_Tick(object sender, EventArgs e)
        {
            getMyGamesAndGamestoreStatsFromServer();
        }

        /// <summary>
        /// Needs at least one installed game and a chat connection. Marks the request in flight and
        /// restarts the timer. On success, stats are applied, IsMyGamesStatsReady is set and the
        /// view refreshed so sorting by stats is current. On failure, the button fades out and the
        /// connection error bar appears. IsMyGamesStatsReady is not cleared in that case.
        /// </summary>
        private void getMyGamesDataFromServer()
        {
            if (InstalledGamesViewModels.Count > 0 && isConnectedToIxneviaChat)
            {
                IsMyGamesStatsUpdating = true;
                restartGamesViewStatTimer();
                LoginSession.Instance.IxneviaService.GetMyGamesDataAsync(delegate(MyGamesDataResult result)
                    {
                        if (result.RequestResult == eAPIResult.Success)
                        {
                            setMyGamesStats(result);
                            IsMyGamesStatsUpdating = false;
                            IsMyGamesStatsReady = true;
                            InstalledGamesViewModelsCollectionViewSource.View.Refresh();
                        }
                        else
                        {
                            IsMyGamesStatsUpdating = false;
                            computeGameStatsButtonDisplayState(eGameStatsButtonStateChangeTrigger.LoggedOutOrConnectionLost);
                            MarketPlaceTopInformationBarViewState = eMarketPlaceTopInformationBarViewState.InternetConnectionErrorView;
                        }
                    });
            }
        }

        /// <summary>
        /// Stop then Start resets the five-minute countdown from now.
        /// </summary>
        private void restartGamesViewStatTimer()
        {
            m_GamesViewStatsTimer.Stop();
            m_GamesViewStatsTimer.Start();
        }

        /// <summary>
        /// Indexes the server results by GameId and updates each installed row by its GameClassID.
        /// Rows missing from the response are zeroed. Example: server data for games 10 and 20 with
        /// rows 10 and 30 fills row 10 and resets row 30 to MinValue, zero playtime and no friends.
        /// 5400 seconds of playtime becomes 1 h 30 min.
        /// </summary>
        private void setMyGamesStats(MyGamesDataResult i_MyGamesData)
        {
            Dictionary<int, MyGameData> allStatsData = i_MyGamesData.Games.ToDictionary(x => x.GameId);
            MyGameData myGamesData;
            foreach (InstalledGameInfoViewModel installedGameInfoViewModel in InstalledGamesViewModels)
            {
                if (allStatsData.ContainsKey(installedGameInfoViewModel.GameClassID))
                {
                    myGamesData = allStatsData[installedGameInfoViewModel.GameClassID];
                    installedGameInfoViewModel.LastPlayed = myGamesData.LastPlayed;
                    installedGameInfoViewModel.IsCurrentlyPlayedByLoggedInUser = myGamesData.IsCurrentlyPlayedByLoggedInUser;
                    installedGameInfoViewModel.TotalPlaytime = TimeSpan.FromSeconds(myGamesData.TotalTimeInSeconds);
                    installedGameInfoViewModel.FriendsNowPlaying = new ObservableCollection<PlayingUserViewModel>(convertPlayingUsersToPlayingUserViewModels(myGamesData.PlayingFriends));
                }
                else
                {
                    installedGameInfoViewModel.LastPlayed = DateTime.MinValue;
                    installedGameInfoViewModel.IsCurrentlyPlayedByLoggedInUser = false;
                    installedGameInfoViewModel.TotalPlaytime = TimeSpan.FromSeconds(0);
                    installedGameInfoViewModel.FriendsNowPlaying = new ObservableCollection<PlayingUserViewModel>();//clean list
                }
            }
        }


        /// <summary>
        /// Clears the ready flag and per-game stats. Here FriendsNowPlaying becomes null, whereas
        /// setMyGamesStats uses an empty collection. IsCurrentlyPlayedByLoggedInUser is not
        /// touched.
        /// </summary>
        private void resetMyGamesStats()
        {
            IsMyGamesStatsReady = false;

            foreach (InstalledGameInfoViewModel installedGameInfoViewModel in InstalledGamesViewModels)
            {
                installedGameInfoViewModel.LastPlayed = DateTime.MinValue;
                installedGameInfoViewModel.TotalPlaytime = TimeSpan.FromSeconds(0);
                installedGameInfoViewModel.FriendsNowPlaying = null;
            }
        }

        /// <summary>
        /// Wraps each playing user in a view model. A null input gives null rather than an empty
        /// list.
        /// </summary>
        private List<PlayingUserViewModel> convertPlayingUsersToPlayingUserViewModels(List<PlayingUser> i_PlayingUsers)
        {
            List<PlayingUserViewModel> playingUserViewModels = null;
            if (i_PlayingUsers != null)
            {
                playingUserViewModels = new List<PlayingUserViewModel>();
                foreach (PlayingUser playingUser in i_PlayingUsers)
                {
                    playingUserViewModels.Add(new PlayingUserViewModel(playingUser));
                }
            }

            return playingUserViewModels;
        }

        /// <summary>
        /// Each half is skipped while its earlier request is still in flight, so timer ticks and
        /// manual refreshes do not stack.
        /// </summary>
        private void getMyGamesAndGamestoreStatsFromServer()
        {
            if (!IsMyGamesStatsUpdating)
            {
                getMyGamesDataFromServer();
            }
            if (!IsGamestoreStatsUpdating)
            {
                updateDataInGamesStore();
            }
        }

        /// <summary>
        /// The setter recomputes the shared refreshing indication only on real changes.
        /// </summary>
        private bool IsMyGamesStatsUpdating
        {
            get { return m_IsMyGamesStatsUpdating; }
            set
            {
                if (m_IsMyGamesStatsUpdating != value)
                {
                    m_IsMyGamesStatsUpdating = value;
                    computeShowGamesViewStatsIndication();
                }
            }
        }

        private bool IsGamestoreStatsUpdating
        {
            get { return m_IsGamestoreStatsUpdating; }
            set
            {
                if (m_IsGamestoreStatsUpdating != value)
                {
                    m_IsGamestoreStatsUpdating = value;
                    computeShowGamesViewStatsIndication();
                }
            }
        }

        /// <summary>
        /// The refreshing indication shows while either the My Games or the games store request is
        /// in flight.
        /// </summary>
        private void computeShowGamesViewStatsIndication()
        {
            ShowGamesViewStatsRefreshingIndication = IsMyGamesStatsUpdating || IsGamestoreStatsUpdating;
        }

        /// <summary>
        /// Asks the games page to pull fresh data. The in-flight flag is cleared when the page
        /// reports Ready through SetGamesStoreState, or by SetInternetConnectionTimedout.
        /// </summary>
        private void updateDataInGamesStore()
        {
            if (m_GamesStoreAPI != null && isConnectedToIxneviaChat)
            {
                IsGamestoreStatsUpdating = true;
                restartGamesViewStatTimer();

                m_GamesStoreAPI.ExecuteMethod("updateDataFromClient");
            }
        }

        /// <summary>
        /// True for a normal or guest connection. False when the chat model does not exist.
        /// </summary>
        private bool isConnectedToIxneviaChat
        {
            get
            {
                bool statsShouldBeUpdatedFromServer = false;

                if (LoginSession.Instance.IxneviaChatService.Model != null)
                {
                    if (LoginSession.Instance.IxneviaChatService.Model.ConnectionStatus == eCSConnectionStatus.Connected ||
                        LoginSession.Instance.IxneviaChatService.Model.ConnectionStatus == eCSConnectionStatus.ConnectedAsGuest)
                    {
                        statsShouldBeUpdatedFromServer = true;
                    }
                }

                return statsShouldBeUpdatedFromServer;
            }
        }

        /// <summary>
        /// Two conditions block showing the button: offline or not LoggedIn, and MyGamesViewState
        /// not Operational. SelectedCategoryChanged turns it on at once for My Games, or for other
        /// categories once loading has ended. LoadingIndicationChanged gives delayed transitions.
        /// Connection lost and not-relevant turn it off without conditions. A restored connection
        /// fades it in only when nothing blocks it. Example: online, logged in, operational,
        /// Featured still loading gives no change until loading ends, then DelayedOn.
        /// </summary>
        private void computeGameStatsButtonDisplayState(eGameStatsButtonStateChangeTrigger i_StateChangeTrigger)
        {
            bool loginAndConnectivityConditionForRefreshButton = !LoginSession.Instance.InternetConnectionManager.IsConnectedToTheInternet || LoginState != eViewLoginState.LoggedIn;
            bool showGameViewStatsIndication = MyGamesViewState != eMyGamesViewState.Operational;

            switch (i_StateChangeTrigger)
            {
                case eGameStatsButtonStateChangeTrigger.SelectedCategoryChanged:
                    if (!loginAndConnectivityConditionForRefreshButton && !showGameViewStatsIndication)
                    {
                        if (SelectedGamesCategoryViewModel != null && SelectedGamesCategoryViewModel.ID == MarketPlaceBaseCategoryPageViewModel.s_CatgoryID_Games_MyGames)
                        {
                            GamesStatsButtonDisplayState = eGameStatsButtonDisplayState.ImmediateOn;
                        }
                        else if (!ShowGamesViewLoadingIndication)
                        {
                            GamesStatsButtonDisplayState = eGameStatsButtonDisplayState.ImmediateOn;
                        }
                    }
                    break;
                case eGameStatsButtonStateChangeTrigger.LoadingIndicationChanged:
                    if (!loginAndConnectivityConditionForRefreshButton && !showGameViewStatsIndication)
                    {
                        GamesStatsButtonDisplayState = ShowGamesViewLoadingIndication ? eGameStatsButtonDisplayState.DelayedOff : eGameStatsButtonDisplayState.DelayedOn;
                    }
                    break;
                // Applied without checking any condition, so losing the connection always hides
                // the button.
                case eGameStatsButtonStateChangeTrigger.LoggedOutOrConnectionLost:
                    GamesStatsButtonDisplayState = eGameStatsButtonDisplayState.QuickFadeOut;
                    break;
                case eGameStatsButtonStateChangeTrigger.LogeedInOrConnectionRestored:
                    if (!ShowGamesViewLoadingIndication && !showGameViewStatsIndication && !loginAndConnectivityConditionForRefreshButton)
                    {
                        GamesStatsButtonDisplayState = eGameStatsButtonDisplayState.QuickFadeIn;
                    }
                    break;
                // Also applied without conditions; used while scanning, with no games, or when the
                // filter leaves nothing.
                case eGameStatsButtonStateChangeTrigger.StatsNotRelevantInSelectedView:
                    GamesStatsButtonDisplayState = eGameStatsButtonDisplayState.ImmediateOff;
                    break;
            }
        }


        #region User Interaction
        #region My Games
        /// <summary>
        /// Launches by class ID through the shortcut manager. Parameters that are not
        /// installed-game rows are ignored.
        /// </summary>
        private void commandButtonLaunchGameClickedExecuted(object i_Parameter)
        {
            InstalledGameInfoViewModel installedGameInfoViewModel = i_Parameter as InstalledGameInfoViewModel;
            if (installedGameInfoViewModel != null)
            {
                ApplicationDataManager.Instance.ApplicationModel.GameShortcutsManager.LaunchGame(installedGameInfoViewModel.GameClassID, true);
            }
        }

        /// <summary>
        /// The parameter is an object array: the row and its current dock flag. The shortcut
        /// manager decides whether to add or remove. The outcome comes back through
        /// addOrRemoveGameShortcutCallback.
        /// </summary>
        private void commandButtonAddRemoveFromDockClickedExecuted(object i_Paramaters)
        {
            object[] paramArray = i_Paramaters as object[];

            InstalledGameInfoViewModel installedGameInfoViewModel = paramArray[0] as InstalledGameInfoViewModel;
            bool hasDockShortcut = (bool)paramArray[1];

            if (installedGameInfoViewModel != null)
            {
                ApplicationDataManager.Instance.ApplicationModel.GameShortcutsManager.AddOrRemoveGameShortcut(installedGameInfoViewModel.GameClassID, addOrRemoveGameShortcutCallback);
            }
        }

        /// <summary>
        /// Tells the games page the new state as strings, the bool as "True" or "False", then
        /// updates the local row so both views agree.
        /// </summary>
        private void addOrRemoveGameShortcutCallback(int i_GameClassId, bool i_ShortcutAdded)
        {
            m_GamesStoreAPI.ExecuteMethod("SwitchAddRemoveButtonFromClient", i_GameClassId.ToString(), i_ShortcutAdded.ToString());
            updateGameHasDockShortcutState(i_GameClassId, i_ShortcutAdded);
        }

        /// <summary>
        /// Games not in the list are ignored.
        /// </summary>
        private void updateGameHasDockShortcutState(int i_GameClassId, bool i_ShortcutAdded)
        {
            InstalledGameInfoViewModel targetInstalledGameInfoViewModel = InstalledGamesViewModels.FirstOrDefault(gameInfoVM => gameInfoVM.GameClassID == i_GameClassId);
            if (targetInstalledGameInfoViewModel != null)
            {
                targetInstalledGameInfoViewModel.HasDockShortcut = i_ShortcutAdded;
            }
        }


        /// <summary>
        /// Runs only when rows exist, because there is nothing to mark otherwise. Each non-empty
        /// docked ID from settings is parsed and its row flagged as docked.
        /// </summary>
        private void initializeMyGamesDockShortcutsState()
        {
            if (InstalledGamesViewModels.Count > 0) //Games were detected or loaded from settings
            {
                int gameClassID;
                foreach (string dockedShortcutsGameClassID in SettingsBL.StaticGeneral.GamesShortcutInDock.Value) //restore indication on sections
                {
                    if (!string.IsNullOrEmpty(dockedShortcutsGameClassID))
                    {
                        int.TryParse(dockedShortcutsGameClassID, out gameClassID);
                        updateGameHasDockShortcutState(gameClassID, true);
                    }
                }
            }
        }

        /// <summary>
        /// A progress value of -1 means no detection is running. Cancelling also clears
        /// IsMyGamesStatsReady.
        /// </summary>
        public void CancelGameDetectionIfInProgress()
        {
            if (LoginSession.Instance.GamesManager.GameDetectionProgress != -1) //Detection in progress
            {
                IsMyGamesStatsReady = false;
                LoginSession.Instance.GamesManager.CancelGameDetectionProcess();
            }
        }

        /// <summary>
        /// Starts a scan only when none is running; see detectInstalledGames.
        /// </summary>
        private void commandButtonStartAutoGamesScanExecuted()
        {
            detectInstalledGames();
        }

        private void commandButtonCloseAutomaticGameDetectionExecuted()
        {
            CancelGameDetectionIfInProgress();
        }

        /// <summary>
        /// Does nothing while a scan is running. Otherwise it marks the session flag, clears and
        /// disables search, shows the scan view and starts the async check with progress updates.
        /// The completion callback detaches the progress handler and rebuilds the list.
        /// </summary>
        private void detectInstalledGames()
        {
            if (LoginSession.Instance.GamesManager.GameDetectionProgress == -1)
            {
                m_DetectionForInstalledGamesRanInThisSession = true;
                // Search is disabled while the text is cleared so no timer starts. The games
                // branch of handleSearchRequest then stores the null term and refreshes the
                // filter.
                SearchBoxText = null;
                toggleSearchEnabled(false);
                handleSearchRequest(SearchBoxText);
                MyGamesViewState = eMyGamesViewState.AutoScanInProgress;

                LoginSession.Instance.GamesManager.GameDetectionProgressChanged += gamesManager_GameDetectionProgressChanged;
                LoginSession.Instance.GamesManager.CheckForInstalledSupportedGamesAsync(checkForInstalledSupportedGamesCallback);
            }
        }

        /// <summary>
        /// Outside the operational view the stats button is switched off; on returning to it the
        /// button is recomputed as for a category change.
        /// </summary>
        private static void MyGameViewState_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowMarketplaceViewModel me = d as WindowMarketplaceViewModel;
            if (me.MyGamesViewState != eMyGamesViewState.Operational)
            {
                me.computeGameStatsButtonDisplayState(eGameStatsButtonStateChangeTrigger.StatsNotRelevantInSelectedView);
            }
            else
            {
                me.computeGameStatsButtonDisplayState(eGameStatsButtonStateChangeTrigger.SelectedCategoryChanged);
            }
        }

        /// <summary>
        /// Mirrors the manager's progress into a bindable property.
        /// </summary>
        private void gamesManager_GameDetectionProgressChanged(object sender, EventArgs e)
        {
            AutoGamesDetectionProgress = LoginSession.Instance.GamesManager.GameDetectionProgress;
        }

        /// <summary>
        /// The async result is not inspected. The rebuild is told games may have been removed,
        /// which triggers dock cleanup.
        /// </summary>
        private void checkForInstalledSupportedGamesCallback(IAsyncResult i_Result)
        {
            LoginSession.Instance.GamesManager.GameDetectionProgressChanged -= gamesManager_GameDetectionProgressChanged;
            onInstalledGamesChanged(true);
        }

        /// <summary>
        /// For each numeric docked ID without a matching installed game, the shortcut manager is
        /// asked to toggle that game's shortcut. Non-numeric entries are left alone. Walking from
        /// the end means entries removed from the list during the loop do not shift those not yet
        /// visited.
        /// </summary>
        private void syncDockButtonsAccordingToInstalledGamesDetectionResults()
        {
            if (SettingsBL.StaticGeneral.GamesShortcutInDock != null)
            {
                for (int i = SettingsBL.StaticGeneral.GamesShortcutInDock.Value.Count - 1; i >= 0; i--)
                {
                    string shortcutNameOrId = SettingsBL.StaticGeneral.GamesShortcutInDock.Value[i];
                    int gameClassId;
                    if (int.TryParse(shortcutNameOrId, out gameClassId))
                    {
                        if (SettingsBL.StaticGeneral.InstalledGames.Value != null)
                        {
                            InstalledGameInfo[] relatedInstalledGames =
                                SettingsBL.StaticGeneral.InstalledGames.Value.Where(obj => obj.GameInfoClassID == gameClassId).ToArray();

                            if (relatedInstalledGames != null && relatedInstalledGames.Length == 0)
                            {
                                ApplicationDataManager.Instance.ApplicationModel.GameShortcutsManager.AddOrRemoveGameShortcut(gameClassId, addOrRemoveGameShortcutCallback);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any non-null menu choice moves to My Games and to the games tab, then starts automatic
        /// or manual detection. Every value other than AutomaticDetection opens manual detection.
        /// Picking the same item again does not fire, because the value has not changed.
        /// </summary>
        private static void selectedAddAGameMenuItem_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowMarketplaceViewModel me = d as WindowMarketplaceViewModel;
            if (me.SelectedAddAGameMenuItem != null)
            {
                //switch category if needed
                me.SwitchToGameCategoryByID(MarketPlaceBaseCategoryPageViewModel.s_CatgoryID_Games_MyGames);

                if (me.GamesAppsViewState != eGamesAppsViewState.GamesView)
                {
                    me.commandSwitchToGamesTabExecuted();
                }

                if ((eMyGamesAddAGameMenuOptions)me.SelectedAddAGameMenuItem == eMyGamesAddAGameMenuOptions.AutomaticDetection)
                {
                    me.commandButtonStartAutoGamesScanExecuted();
                }
                else
                {
                    me.openManualGameDetectionView();
                }
            }
        }
        #endregion //My Games

        #region Manual Detection
        /// <summary>
        /// A running automatic scan is cancelled first, so the two detections never run together.
        /// </summary>
        private void openManualGameDetectionView()
        {
            CancelGameDetectionIfInProgress();
            IsManualDetectionInProgress = true;
        }

        /// <summary>
        /// Closes the manual view and resets the shared manual detection view model to its first
        /// step.
        /// </summary>
        private void commandButtonCloseManualDetectionExecuted()
        {
            IsManualDetectionInProgress = false;

            ApplicationDataManager.Instance.ApplicationModel.ViewModelsManager.ManualGameDetectionVM.ResetToInitialState();
        }

        /// <summary>
        /// Adding or updating a game cannot remove one, so dock cleanup is skipped.
        /// </summary>
        private void GamesManager_InstalledGameAddedOrUpdated(object sender, EventArgs e)
        {
            onInstalledGamesChanged(false);
        }

        /// <summary>
        /// Rebuilds the list, cleans dock shortcuts only after scans, sends the list to the games
        /// page, sets the My Games view state and re-enables search. Search only actually turns on
        /// in an operational My Games view.
        /// </summary>
        private void onInstalledGamesChanged(bool i_WasPossiblyRemoved = false)
        {
            populateInstalledGamesVM();

            if (i_WasPossiblyRemoved)
            {
                syncDockButtonsAccordingToInstalledGamesDetectionResults();
            }

            sendInstalledGamesListToJS();
            SwitchToOperationalOrNoGamesViewState();
            toggleSearchEnabled(true);
        }
        #endregion //Manual Detection

        #region Open URL
        /// <summary>
        /// Called by the games page. new Uri throws on a malformed address, which is logged. For
        /// addresses starting with one fixed site prefix, a query parameter is appended when the
        /// analytics settings JSON has "UsingChecker" equal to "true", ignoring case. A JSON parse
        /// failure just skips that step. The address opens in the default OS browser.
        /// </summary>
        internal static void OpenUrlInDefaultBrowserCallbackFromJS(string url)
        {
            try
            {
                new Uri(url);

                if (url.StartsWith("http://mmotraffic.com")
                    && !string.IsNullOrEmpty(SettingsBL.StaticBasic.AnalyticsParameters.Value))
                {
                    try
                    {
                        JToken jsonAnalyticsParameters = (JToken)JsonConvert.DeserializeObject(SettingsBL.StaticBasic.AnalyticsParameters.Value);
                        JToken usingCheckerString = jsonAnalyticsParameters["UsingChecker"];
                        if (usingCheckerString != null && usingCheckerString.ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase))
                        {
                            url += "?subid=UsingChecker";
                        }
                    }
                    catch (Exception)
                    {
                        //do nothing
                    }
                }

                new ActionBrowseToUri() { URL = url, OpenInDefaultOSBrowser = true }.InvokeManual();
            }
            catch (Exception ex)
            {
                s_Logger.LogInfo($"Unable to open default browser url for games store: {ex}");
            }
        }

        /// <summary>
        /// Instance entry point for the same static handler.
        /// </summary>
        public void OpenUrlInDefaultBrowser(string i_URL)
        {
            OpenUrlInDefaultBrowserCallbackFromJS(i_URL);
        }
        #endregion //Open URL

        #region JS communication
        /// <summary>
        /// Builds a JSON object by string concatenation, keyed by class ID, each entry with Id and
        /// Title. Example: two games give {"12":{ "Id": 12, "Title": "A" },"34":{ "Id": 34,
        /// "Title": "B" }}. Null entries and games unknown to the games manager are skipped.
        /// Nothing is sent while the page bridge or the settings list is missing.
        /// </summary>
        private void sendInstalledGamesListToJS()
        {
            if (m_GamesStoreAPI == null)
            {
                s_Logger.LogError("GameStoreAPI not initialized!");
                return;
            }

            if (SettingsBL.StaticGeneral.InstalledGames == null || SettingsBL.StaticGeneral.InstalledGames.Value == null)
            {
                s_Logger.LogError("something is wrong with the installed games list");
                return;
            }

            string relevantValuesOfInstalledGamesAsJason = "{";
            string seperatorBlock = "";
            GameInfo gameInfo;
            foreach (InstalledGameInfo installedGameInfo in SettingsBL.StaticGeneral.InstalledGames.Value)
            {
                if (installedGameInfo == null)
                {
                    s_Logger.LogError("installed game is null!");
                    continue;
                }

                gameInfo = LoginSession.Instance.GamesManager.GetGameInfoByID(installedGameInfo.GameInfoID);
                if (gameInfo != null)
                {
                    relevantValuesOfInstalledGamesAsJason += seperatorBlock + "\"" + installedGameInfo.GameInfoClassID + "\"" +
                        ":{ \"Id\": " + installedGameInfo.GameInfoClassID + ", \"Title\": \"" + gameInfo.GameTitle + "\" }";

                    // The separator stays empty until the first entry is written, so the object
                    // never starts with a comma.
                    seperatorBlock = ",";
                }
            }

            relevantValuesOfInstalledGamesAsJason += "}";

            m_GamesStoreAPI.ExecuteMethod("InstalledGamesList", relevantValuesOfInstalledGamesAsJason);
        }

        /// <summary>
        /// Accepts plain state names or forms with underscores. Example: "Ready_x_Featured" gives
        /// state Ready and category "Games_Featured". With fewer than three parts no category is
        /// read. Ready clears the store's in-flight flag. A matching category is marked ready and
        /// stops its loading indication. The first move away from NotInitialized sends any cached
        /// category. Parse failures are logged.
        /// </summary>
        internal void SetGamesStoreState(string i_StateId)
        {
            string gameCategoryId = string.Empty;

            try
            {
                if (i_StateId.Contains('_'))//looking for game category update if received
                {
                    string[] splittedIdString = i_StateId.Split('_');
                    i_StateId = splittedIdString[0];
                    if (splittedIdString.Length >= 3)
                    {
                        gameCategoryId = "Games_" + splittedIdString[2];
                    }
                }

                // Enum.Parse matches names case-sensitively and throws on unknown ones; the catch
                // below logs that.
                eWebGamesStoreState state = (eWebGamesStoreState)Enum.Parse(typeof(eWebGamesStoreState), i_StateId);

                eWebGamesStoreState lastWebGamesStoreState = WebGamesStoreState;
                WebGamesStoreState = state;
                s_Logger.LogInfo("WebGamesStoreState: " + WebGamesStoreState);

                if (state == eWebGamesStoreState.Ready)
                {
                    IsGamestoreStatsUpdating = false;
                }

                if (!string.IsNullOrEmpty(gameCategoryId))
                {
                    foreach (MarketplaceGamesCategoryPageViewModel gameCategoryPageVM in GamesCategoryViewModels)
                    {
                        if (gameCategoryPageVM.ID == gameCategoryId)
                        {
                            switch (state)
                            {
                                case eWebGamesStoreState.NotInitialized:
                                    break;
                                case eWebGamesStoreState.Ready:
                                    // Only the selected category's loading indication is stopped.
                                    // Others just remember that they are ready.
                                    gameCategoryPageVM.IsContentReady = true;
                                    if (SelectedGamesCategoryViewModel.ID == gameCategoryPageVM.ID)
                                    {
                                        changeGamesViewLoadingIndicationWithMinimumTime(false);
                                    }

                                    // Fresh content from the page while the error bar shows means
                                    // the connection works. The bar is synced with the connection
                                    // forced on.
                                    if (MarketPlaceTopInformationBarViewState == eMarketPlaceTopInformationBarViewState.InternetConnectionErrorView)
                                    {
                                        computeGameStatsButtonDisplayState(eGameStatsButtonStateChangeTrigger.LoggedOutOrConnectionLost);
                                        SyncTopIndicationBar(true);
                                    }
                                    break;
                                case eWebGamesStoreState.Updating:
                                    if (MarketPlaceTopInformationBarViewState == eMarketPlaceTopInformationBarViewState.InternetConnectionErrorView)
                                    {
                                        computeGameStatsButtonDisplayState(eGameStatsButtonStateChangeTrigger.LoggedOutOrConnectionLost);
                                        SyncTopIndicationBar(true);
                                    }
                                    break;
                            }
                        }
                    }
                }

                // Runs once per NotInitialized-to-initialized transition.
                // ResetIsContentReadyForGamesCategories returns the state to NotInitialized, so a
                // reopened window repeats it.
                if (lastWebGamesStoreState == eWebGamesStoreState.NotInitialized && WebGamesStoreState != eWebGamesStoreState.NotInitialized && !string.IsNullOrEmpty(LastRequestedGamesCategory))//for dock INstalation
                {
                    changeGamesCategory(LastRequestedGamesCategory);
                    LastRequestedGamesCategory = "";
                }
            }
            catch (Exception ex)
            {
                s_Logger.HandleCatch(ex, "Unable to parse state enum: " + i_StateId, false);
            }
        }

        /// <summary>
        /// While a scan runs the list is not sent. onInstalledGamesChanged sends it once the scan
        /// finishes.
        /// </summary>
        internal void GetInstalledGames()
        {
            if (LoginSession.Instance.GamesManager.GameDetectionProgress == -1)
            {
                sendInstalledGamesListToJS();
            }
        }

        /// <summary>
        /// Adding from the page uses the same toggle and callback as the My Games dock button, so
        /// both views are updated.
        /// </summary>
        internal void AddGameDockButton(int i_GameClassId)
        {
            ApplicationDataManager.Instance.ApplicationModel.GameShortcutsManager.AddOrRemoveGameShortcut(i_GameClassId, addOrRemoveGameShortcutCallback);
        }

        /// <summary>
        /// Builds the chat address by appending a fixed domain suffix to the buddy name, then opens
        /// the chat.
        /// </summary>
        internal void ChatWithBuddy(string i_BuddyName)
        {
            string buddyAddress = i_BuddyName + "@xmpp.messaging.example";
            new ActionChatWithBuddies() { ChattableBuddyAsString = buddyAddress }.InvokeManual();
        }

        /// <summary>
        /// Sends the docked IDs as a comma-separated string in settings order, or an empty string
        /// when none are docked.
        /// </summary>
        internal void GetDockedGameShortcuts()
        {
            string dockedShortcuts = string.Empty;
            string seperatorBlock = "";
            foreach (string dockedShortcutGameClassID in SettingsBL.StaticGeneral.GamesShortcutInDock.Value)
            {
                dockedShortcuts = dockedShortcuts + seperatorBlock + dockedShortcutGameClassID;
                seperatorBlock = ",";
            }

            m_GamesStoreAPI.ExecuteMethod("DockShortcutsListCallback", dockedShortcuts);
        }

        internal void OpenAddFriendsWindow()
        {
            ActionBrowseToUri addFriendsAction = new ActionBrowseToUri() { TargetTabName = "IxneviaAddFriends" };
            string userName = LoginSession.Instance.IxneviaChatService.TryGetAutoLoginUserNameFromStoredCredentials();
            string password = LoginSession.Instance.IxneviaChatService.TryGetAutoLoginPasswordFromStoredCredentials();
            addFriendsAction.URL = "https://client.service.example/Register/AddFriends.html?Username=" + Uri.EscapeDataString(userName) + "&Key=" + IxneVia.Client.CommonUtils.SharedFramework.Utils.MD5HashUTF8(password);
            addFriendsAction.SupressPromotions = true;
            addFriendsAction.InvokeManual();
        }
        #endregion //JS communication
        #endregion //User Interaction
        #endregion //Games Tab
        #endregion //Others

        /// <summary>
        /// Shows the connection error bar and clears the games store in-flight flag so the next
        /// refresh can run. The stats button fades out.
        /// </summary>
        internal void SetInternetConnectionTimedout()
        {
            MarketPlaceTopInformationBarViewState = eMarketPlaceTopInformationBarViewState.InternetConnectionErrorView;
            IsGamestoreStatsUpdating = false;
            computeGameStatsButtonDisplayState(eGameStatsButtonStateChangeTrigger.LoggedOutOrConnectionLost);
        }

        /// <summary>
        /// Flow order: NotInFlow, then PendingLogin when logged out, then InputCode, then
        /// CheckingCode, then Redeemed or back to InputCode with an error.
        /// </summary>
        public enum eRedeemAppFlowState
        {
            NotInFlow,
            PendingLogin,
            InputCode,
            CheckingCode,
            Redeemed
        }

        #region Guidance Layer

        public static readonly DependencyProperty ShowAppStoreGuidanceLayerProperty = DependencyProperty.Register("ShowAppStoreGuidanceLayer", typeof(bool), typeof(WindowMarketplaceViewModel));
        public bool ShowAppStoreGuidanceLayer
        {
            get { return (bool)GetValue(ShowAppStoreGuidanceLayerProperty); }
            set { SetValue(ShowAppStoreGuidanceLayerProperty, value); }
        }

        /// <summary>
        /// Its callback syncs the top bar, because a visible games guidance layer collapses it.
        /// </summary>
        public static readonly DependencyProperty ShowGamesStoreGuidanceLayerProperty = DependencyProperty.Register("ShowGamesStoreGuidanceLayer", typeof(bool), typeof(WindowMarketplaceViewModel), new PropertyMetadata(showGamesStoreGuidanceLayer_Changed));
        public bool ShowGamesStoreGuidanceLayer
        {
            get { return (bool)GetValue(ShowGamesStoreGuidanceLayerProperty); }
            set { SetValue(ShowGamesStoreGuidanceLayerProperty, value); }
        }

        private static void showGamesStoreGuidanceLayer_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowMarketplaceViewModel me = d as WindowMarketplaceViewModel;

            me.SyncTopIndicationBar();
        }

        public static readonly DependencyProperty CommandAppsStoreGuidanceLayerHandledClickedProperty = DependencyProperty.Register("CommandAppsStoreGuidanceLayerHandledClicked", typeof(ICommand), typeof(WindowMarketplaceViewModel));
        public ICommand CommandAppsStoreGuidanceLayerHandledClicked
        {
            get { return (ICommand)GetValue(CommandAppsStoreGuidanceLayerHandledClickedProperty); }
            set { SetValue(CommandAppsStoreGuidanceLayerHandledClickedProperty, value); }
        }

        private void commandAppsStoreGuidanceLayerHandledClickedExecuted()
        {
            appstoreGuidanceLayerHandled();
        }

        private void commandGamesStoreGuidanceLayerHandledClickedExecuted()
        {
            GamesStoreGuidanceLayerHandled();
        }

        /// <summary>
        /// Persists the handled flag only the first time. Every call hides the layer and notifies
        /// the games page.
        /// </summary>
        public void GamesStoreGuidanceLayerHandled()
        {
            if (!SettingsBL.StaticGuidanceLayer.GuidanceLayer_GamesStoreGuidance_Handled.Value)
            {
                SettingsBL.StaticGuidanceLayer.GuidanceLayer_GamesStoreGuidance_Handled.Value = true;
                SettingsBL.StaticGuidanceLayer.SaveAsync();
            }

            ShowGamesStoreGuidanceLayer = false;
            m_GamesStoreAPI.ExecuteMethod("GuidanceLayerGamesStoreHandledCallback");
        }

        /// <summary>
        /// Acts only while the layer is showing. Many navigation events call it, so the first
        /// interaction dismisses the layer and saves that.
        /// </summary>
        private void appstoreGuidanceLayerHandled()
        {
            if (ShowAppStoreGuidanceLayer)
            {
                SettingsBL.StaticGuidanceLayer.GuidanceLayer_AppstoreGuidance_Handled.Value = true;
                SettingsBL.StaticGuidanceLayer.SaveAsync();

                ShowAppStoreGuidanceLayer = false;
            }
        }
        #endregion
        #region Login

        /// <summary>
        /// Note above the login box. startRedeemFlow sets it; a plain sign-in clears it.
        /// </summary>
        public static readonly DependencyProperty PreLoginCommentProperty = DependencyProperty.Register("PreLoginComment", typeof(string), typeof(WindowMarketplaceViewModel));
        public string PreLoginComment
        {
            get { return (string)GetValue(PreLoginCommentProperty); }
            set { SetValue(PreLoginCommentProperty, value); }
        }

        /// <summary>
        /// Collapsed by default. SyncTopIndicationBar and the error paths set it.
        /// </summary>
        public static readonly DependencyProperty MarketPlaceTopInformationBarViewStateProperty = DependencyProperty.Register("MarketPlaceTopInformationBarViewState", typeof(eMarketPlaceTopInformationBarViewState), typeof(WindowMarketplaceViewModel), new PropertyMetadata(eMarketPlaceTopInformationBarViewState.Collapse));
        public eMarketPlaceTopInformationBarViewState MarketPlaceTopInformationBarViewState
        {
            get { return (eMarketPlaceTopInformationBarViewState)GetValue(MarketPlaceTopInformationBarViewStateProperty); }
            set { SetValue(MarketPlaceTopInformationBarViewStateProperty, value); }
        }

        public static readonly DependencyProperty RetryingToConnectToServerProperty = DependencyProperty.Register("RetryingToConnectToServer", typeof(bool), typeof(WindowMarketplaceViewModel));
        public bool RetryingToConnectToServer
        {
            get { return (bool)GetValue(RetryingToConnectToServerProperty); }
            set { SetValue(RetryingToConnectToServerProperty, value); }
        }

        /// <summary>
        /// Closing the box, by the user or by a successful login, runs onLoginBoxClosed through the
        /// callback.
        /// </summary>
        public static readonly DependencyProperty ShowLoginBoxProperty = DependencyProperty.Register("ShowLoginBox", typeof(bool), typeof(WindowMarketplaceViewModel), new PropertyMetadata(ShowLoginBoxChangedCallback));
        public bool ShowLoginBox
        {
            get { return (bool)GetValue(ShowLoginBoxProperty); }
            set { SetValue(ShowLoginBoxProperty, value); }
        }

        /// <summary>
        /// Only the closing transition matters; opening needs no extra work.
        /// </summary>
        private static void ShowLoginBoxChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool showLoginBox = (bool)e.NewValue;
            if (!showLoginBox)
            {
                WindowMarketplaceViewModel me = (WindowMarketplaceViewModel)d;

                me.onLoginBoxClosed();
            }
        }

        public static readonly DependencyProperty CommandSignInButtonClickedProperty = DependencyProperty.Register("CommandSignInButtonClicked", typeof(ICommand), typeof(WindowMarketplaceViewModel));
        public ICommand CommandSignInButtonClicked
        {
            get { return (ICommand)GetValue(CommandSignInButtonClickedProperty); }
            set { SetValue(CommandSignInButtonClickedProperty, value); }
        }

        public static readonly DependencyProperty CommandButtonCloseLoginBoxProperty = DependencyProperty.Register("CommandButtonCloseLoginBox", typeof(ICommand), typeof(WindowMarketplaceViewModel));
        public ICommand CommandButtonCloseLoginBox
        {
            get { return (ICommand)GetValue(CommandButtonCloseLoginBoxProperty); }
            set { SetValue(CommandButtonCloseLoginBoxProperty, value); }
        }

        public static readonly DependencyProperty CommandRetryButtonClickedProperty = DependencyProperty.Register("CommandRetryButtonClicked", typeof(ICommand), typeof(WindowMarketplaceViewModel));
        public ICommand CommandRetryButtonClicked
        {
            get { return (ICommand)GetValue(CommandRetryButtonClickedProperty); }
            set { SetValue(CommandRetryButtonClickedProperty, value); }
        }

        public static readonly DependencyProperty CommandLoginButtonClickedProperty = DependencyProperty.Register("CommandLoginButtonClicked", typeof(ICommand), typeof(WindowMarketplaceViewModel));
        public ICommand CommandLoginButtonClicked
        {
            get { return (ICommand)GetValue(CommandLoginButtonClickedProperty); }
            set { SetValue(CommandLoginButtonClickedProperty, value); }
        }

        /// <summary>
        /// Clears any redeem note so a plain sign-in shows no reason text.
        /// </summary>
        private void commandSignInButtonClickedExecuted()
        {
            PreLoginComment = null;
            ShowLoginBox = true;
        }


        private void commandButtonCloseLoginBoxExecuted()
        {
            ShowLoginBox = false;
        }

        private void commandRetryButtonClickedExecuted()
        {
        }

        /// <summary>
        /// The parameter is an object array: the username string and the PasswordBox. The password
        /// is read straight from the box. This method does not close the box;
        /// handleIxneviaChat_StateChanged hides it when the chat state reaches LoggedIn.
        /// </summary>
        private void commandLoginButtonClickedExecuted(object i_Param)
        {
            object[] paramArray = (object[])i_Param;

            if (paramArray.Length >= 1)
            {
                string username = (string)paramArray[0];
                string password = ((PasswordBox)paramArray[1]).Password;

                LoginSession.Instance.LoginService.Login(username, password);
            }
        }
        #endregion

        #region My Thoughts - API

        /// <summary>
        /// Set while the manual detection view is open. Cleared on every tab switch and by its
        /// close command.
        /// </summary>
        public static readonly DependencyProperty IsManualDetectionInProgressProperty = DependencyProperty.Register("IsManualDetectionInProgress", typeof(bool), typeof(WindowMarketplaceViewModel));
        public bool IsManualDetectionInProgress
        {
            get { return (bool)GetValue(IsManualDetectionInProgressProperty); }
            set { SetValue(IsManualDetectionInProgressProperty, value); }
        }

        /* -------------- Games -------------- */
        public ObservableCollection<InstalledGameInfoViewModel> InstalledGamesViewModels
        {
            get { return (ObservableCollection<InstalledGameInfoViewModel>)GetValue(InstalledGamesViewModelsProperty); }
            set { SetValue(InstalledGamesViewModelsProperty, value); }
        }

        public static readonly DependencyProperty InstalledGamesViewModelsProperty = DependencyProperty.Register("InstalledGamesViewModels", typeof(ObservableCollection<InstalledGameInfoViewModel>), typeof(WindowMarketplaceViewModel));

        /// <summary>
        /// Its View carries the search filter and sort descriptions. The filter is set once in
        /// initializeMyGames.
        /// </summary>
        public CollectionViewSource InstalledGamesViewModelsCollectionViewSource
        {
            get { return (CollectionViewSource)GetValue(InstalledGamesViewModelsCollectionViewSourceProperty); }
            set { SetValue(InstalledGamesViewModelsCollectionViewSourceProperty, value); }
        }

        public static readonly DependencyProperty InstalledGamesViewModelsCollectionViewSourceProperty = DependencyProperty.Register("InstalledGamesViewModelsCollectionViewSource", typeof(CollectionViewSource), typeof(WindowMarketplaceViewModel));

        /// <summary>
        /// Changes update the stats button: off outside Operational, recomputed as a category
        /// change on reaching it.
        /// </summary>
        public static readonly DependencyProperty MyGamesViewStateProperty = DependencyProperty.Register("MyGamesViewState", typeof(eMyGamesViewState), typeof(WindowMarketplaceViewModel), new PropertyMetadata(MyGameViewState_PropertyChanged));
        public eMyGamesViewState MyGamesViewState
        {
            get { return (eMyGamesViewState)GetValue(MyGamesViewStateProperty); }
            set { SetValue(MyGamesViewStateProperty, value); }
        }

        /// <summary>
        /// Changes recompute the stats button through
        /// handleGamesViewLoadingIndication_PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty ShowGamesViewLoadingIndicationProperty = DependencyProperty.Register("ShowGamesViewLoadingIndication", typeof(bool), typeof(WindowMarketplaceViewModel), new PropertyMetadata(handleGamesViewLoadingIndication_PropertyChanged));
        public bool ShowGamesViewLoadingIndication
        {
            get { return (bool)GetValue(ShowGamesViewLoadingIndicationProperty); }
            set { SetValue(ShowGamesViewLoadingIndicationProperty, value); }
        }

        /// <summary>
        /// Copied from the games manager's progress while a scan runs.
        /// </summary>
        public static readonly DependencyProperty AutoGamesDetectionProgressProperty = DependencyProperty.Register("AutoGamesDetectionProgress", typeof(int), typeof(WindowMarketplaceViewModel));
        public int AutoGamesDetectionProgress
        {
            get { return (int)GetValue(AutoGamesDetectionProgressProperty); }
            set { SetValue(AutoGamesDetectionProgressProperty, value); }
        }

        public static readonly DependencyProperty CommandButtonCancelAutomaticGamesDetectionProperty = DependencyProperty.Register("CommandButtonCancelAutomaticGamesDetection", typeof(ICommand), typeof(WindowMarketplaceViewModel));
        public ICommand CommandButtonCancelAutomaticGamesDetection
        {
            get { return (ICommand)GetValue(CommandButtonCancelAutomaticGamesDetectionProperty); }
            set { SetValue(CommandButtonCancelAutomaticGamesDetectionProperty, value); }
        }

        public static readonly DependencyProperty CommandButtonLaunchGameClickedProperty = DependencyProperty.Register("CommandButtonLaunchGameClicked", typeof(ICommand), typeof(WindowMarketplaceViewModel));
        public ICommand CommandButtonLaunchGameClicked
        {
            get { return (ICommand)GetValue(CommandButtonLaunchGameClickedProperty); }
            set { SetValue(CommandButtonLaunchGameClickedProperty, value); }
        }

        public static readonly DependencyProperty CommandButtonAddRemoveFromDockClickedProperty = DependencyProperty.Register("CommandButtonAddRemoveFromDockClicked", typeof(ICommand), typeof(WindowMarketplaceViewModel));
        public ICommand CommandButtonAddRemoveFromDockClicked
        {
            get { return (ICommand)GetValue(CommandButtonAddRemoveFromDockClickedProperty); }
            set { SetValue(CommandButtonAddRemoveFromDockClickedProperty, value); }
        }

        public bool PasswordHasValue
        {
            get { return (bool)GetValue(PasswordHasValueProperty); }
            set { SetValue(PasswordHasValueProperty, value); }
        }

        // Using a DependencyProperty as the backing store for PasswordHasValue.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PasswordHasValueProperty =
            DependencyProperty.Register("PasswordHasValue", typeof(bool), typeof(WindowMarketplaceViewModel), new PropertyMetadata(passwordHasValueChanged));

        private static void passwordHasValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        public static readonly DependencyProperty CommandButtonOpenManualDetectionViewClickedProperty = DependencyProperty.Register("CommandButtonOpenManualDetectionViewClicked", typeof(ICommand), typeof(WindowMarketplaceViewModel));
        public ICommand CommandButtonOpenManualDetectionViewClicked
        {
            get { return (ICommand)GetValue(CommandButtonOpenManualDetectionViewClickedProperty); }
            set { SetValue(CommandButtonOpenManualDetectionViewClickedProperty, value); }
        }

        public static readonly DependencyProperty CommandButtonCloseManualDetectionProperty = DependencyProperty.Register("CommandButtonCloseManualDetection", typeof(ICommand), typeof(WindowMarketplaceViewModel));
        public ICommand CommandButtonCloseManualDetection
        {
            get { return (ICommand)GetValue(CommandButtonCloseManualDetectionProperty); }
            set { SetValue(CommandButtonCloseManualDetectionProperty, value); }
        }

        public static readonly DependencyProperty CommandButtonStartAutoGamesScanClickedProperty = DependencyProperty.Register("CommandButtonStartAutoGamesScanClicked", typeof(ICommand), typeof(WindowMarketplaceViewModel));
        public ICommand CommandButtonStartAutoGamesScanClicked
        {
            get { return (ICommand)GetValue(CommandButtonStartAutoGamesScanClickedProperty); }
            set { SetValue(CommandButtonStartAutoGamesScanClickedProperty, value); }
        }

        /// <summary>
        /// Typed as Enum. The callback casts it to eMyGamesAddAGameMenuOptions to choose the
        /// detection mode.
        /// </summary>
        public static readonly DependencyProperty SelectedAddAGameMenuItemProperty = DependencyProperty.Register("SelectedAddAGameMenuItem", typeof(Enum), typeof(WindowMarketplaceViewModel), new PropertyMetadata(selectedAddAGameMenuItem_PropertyChanged));
        public Enum SelectedAddAGameMenuItem
        {
            get { return (Enum)GetValue(SelectedAddAGameMenuItemProperty); }
            set { SetValue(SelectedAddAGameMenuItemProperty, value); }
        }

        public static readonly DependencyProperty CommandButtonRefreshStatsClickedProperty = DependencyProperty.Register("CommandButtonRefreshStatsClicked", typeof(ICommand), typeof(WindowMarketplaceViewModel));
        public ICommand CommandButtonRefreshStatsClicked
        {
            get { return (ICommand)GetValue(CommandButtonRefreshStatsClickedProperty); }
            set { SetValue(CommandButtonRefreshStatsClickedProperty, value); }
        }

        /// <summary>
        /// True while either the My Games or the games store stats request is in flight.
        /// </summary>
        public static readonly DependencyProperty ShowGamesViewStatsRefreshingIndicationProperty = DependencyProperty.Register("ShowGamesViewStatsRefreshingIndication", typeof(bool), typeof(WindowMarketplaceViewModel));
        public bool ShowGamesViewStatsRefreshingIndication
        {
            get { return (bool)GetValue(ShowGamesViewStatsRefreshingIndicationProperty); }
            set { SetValue(ShowGamesViewStatsRefreshingIndicationProperty, value); }
        }

        /// <summary>
        /// Set after a successful My Games fetch. Cleared when stats are reset or a scan is
        /// cancelled.
        /// </summary>
        public static readonly DependencyProperty IsMyGamesStatsReadyProperty = DependencyProperty.Register("IsMyGamesStatsReady", typeof(bool), typeof(WindowMarketplaceViewModel), new PropertyMetadata(false));
        public bool IsMyGamesStatsReady
        {
            get { return (bool)GetValue(IsMyGamesStatsReadyProperty); }
            set { SetValue(IsMyGamesStatsReadyProperty, value); }
        }

        /// <summary>
        /// Header indicator for the first sort column; null when headers are reset.
        /// </summary>
        public static readonly DependencyProperty MyGamesColumnToSortByProperty = DependencyProperty.Register("MyGamesColumnToSortBy", typeof(string), typeof(WindowMarketplaceViewModel));
        public string MyGamesColumnToSortBy
        {
            get { return (string)GetValue(MyGamesColumnToSortByProperty); }
            set { SetValue(MyGamesColumnToSortByProperty, value); }
        }


        /// <summary>
        /// Direction for the first sort column. When null, saving keeps the previously stored
        /// direction.
        /// </summary>
        public static readonly DependencyProperty MyGamesColumnSortDirectionProperty = DependencyProperty.Register("MyGamesColumnSortDirection", typeof(ListSortDirection?), typeof(WindowMarketplaceViewModel));
        public ListSortDirection? MyGamesColumnSortDirection
        {
            get { return (ListSortDirection?)GetValue(MyGamesColumnSortDirectionProperty); }
            set { SetValue(MyGamesColumnSortDirectionProperty, value); }
        }

        /// <summary>
        /// Visual state of the refresh stats button, set only by
        /// computeGameStatsButtonDisplayState.
        /// </summary>
        public static readonly DependencyProperty GamesStatsButtonDisplayStateProperty = DependencyProperty.Register("GamesStatsButtonDisplayState", typeof(eGameStatsButtonDisplayState), typeof(WindowMarketplaceViewModel));
        public eGameStatsButtonDisplayState GamesStatsButtonDisplayState
        {
            get { return (eGameStatsButtonDisplayState)GetValue(GamesStatsButtonDisplayStateProperty); }
            set { SetValue(GamesStatsButtonDisplayStateProperty, value); }
        }

        public static readonly DependencyProperty CommandGamesStoreGuidanceLayerHandledClickedProperty = DependencyProperty.Register("CommandGamesStoreGuidanceLayerHandledClicked", typeof(ICommand), typeof(WindowMarketplaceViewModel));
        public ICommand CommandGamesStoreGuidanceLayerHandledClicked
        {
            get { return (ICommand)GetValue(CommandGamesStoreGuidanceLayerHandledClickedProperty); }
            set { SetValue(CommandGamesStoreGuidanceLayerHandledClickedProperty, value); }
        }

        /// <summary>
        /// Shared logger for sort, browser-open and games page messages.
        /// </summary>
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        #endregion       
    }
}
