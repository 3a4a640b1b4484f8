/*
 * Keeps a window of instant-messaging tabs in step with a set of per-service selector toggles,
 * creating, keeping or disconnecting one tab view model per checked service. After construction,
 * InitializeUI builds the selectors from configuration, checks the ones saved in settings and
 * builds the first set of tab view models. Later changes go through the management panel's close
 * command, ActivateAnAvailableIMService or a package uninstall, each of which re-runs the same
 * reconciliation, saves the checked services and resizes the window minimum. The class also drives
 * two badge counters: pending friend requests on the ImIxnevia service, and a delayed one-shot
 * signup hint that is cleared once the chat service reports it is ready.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.Commands;
using IxneVia.Client.Core.Data;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.BL;
using IxneVia.Client.BL.PurplizerAdapters;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.Client.BL.IxneviaChatAdapters;
using IxneVia.Client.BL.Managers;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.Services;

namespace IxneVia.Client.Core.ViewModels
{
    public class WindowMultiIMViewModel
        : BaseWindowViewModel
    {
        #region Data
        /// <summary>
        /// Owner type passed to every DependencyProperty.Register call below.
        /// </summary>
        private static Type s_thisType = typeof(WindowMultiIMViewModel);

        /// <summary>
        /// Minimum window width while at most six tabs are shown; updateWindowMinWidth adds
        /// k_TabMinWidth for each tab beyond six.
        /// </summary>
        private static readonly double k_WindowDefaultMinWidth = 330;
        private static readonly double k_TabMinWidth = 41;

        /// <summary>
        /// Fallback list of selectable services, used only when the configuration has no
        /// MultiIMConfiguration or no AvailableServices list. Each entry is an enum name, because
        /// createIMServiceSelectorViewModels turns it back into an eIMServiceID with Enum.Parse.
        /// </summary>
        private readonly static StringCollection k_DefaultAvailableIMServices = new StringCollection
                                                                                     {
                                                                                         eIMServiceID.
                                                                                             ImIxnevia.
                                                                                             ToString(),

                                                                                         eIMServiceID.Skype.
                                                                                             ToString(),
                                                                                         eIMServiceID.Facebook.
                                                                                             ToString(),
                                                                                         eIMServiceID.GTalk.
                                                                                             ToString(),
                                                                                         eIMServiceID.Raptr.
                                                                                             ToString(),
                                                                                         eIMServiceID.Steam.
                                                                                             ToString(),
                                                                                         eIMServiceID.XFire.
                                                                                             ToString(),
                                                                                         eIMServiceID.YahooMessenger.
                                                                                             ToString()
                                                                                     };
        #endregion

        public static readonly DependencyProperty IMViewModelsProperty =
            DependencyProperty.Register("IMViewModels", typeof(Dictionary<eIMServiceID, BaseIMViewModel>), s_thisType);

        /// <summary>
        /// Changing this value runs SelectedIMViewModel_Changed, which connects the newly selected
        /// tab.
        /// </summary>
        public static readonly DependencyProperty SelectedIMViewModelProperty = DependencyProperty.Register("SelectedIMViewModel",
                                                                                                            typeof(BaseIMViewModel), s_thisType, new PropertyMetadata(SelectedIMViewModel_Changed));
        public static readonly DependencyProperty IMServiceSelectorViewModelsProperty = DependencyProperty.Register("IMServiceSelectorViewModels", 
                                                                                                                    typeof(Dictionary<eIMServiceID, IMServiceSelectorViewModel>), s_thisType);

        public static readonly DependencyProperty IsManagementPanelOpenProperty =
            DependencyProperty.Register("IsManagementPanelOpen", typeof (bool), s_thisType);

        public static readonly DependencyProperty ShouldShowErrorMessageProperty =
            DependencyProperty.Register("ShouldShowErrorMessage", typeof(bool), s_thisType);

        public static readonly DependencyProperty WindowMinWidthProperty =
            DependencyProperty.Register("WindowMinWidth", typeof(double), s_thisType);

        /// <summary>
        /// Both are stored by the PromoViewAreaReady override so the parameterless overload can
        /// forward them later.
        /// </summary>
        private ePromoLayerViewTargetType m_ViewTarget;
        private string m_WindowName;
        #region Construction
        /// <summary>
        /// Outside design time this subscribes to package changes, so uninstalling a package can
        /// remove its tab, and registers the friendship-request badge. Tabs and commands are not
        /// built here; InitializeUI must run before any member that reads
        /// IMServiceSelectorViewModels, which stays null until then.
        /// </summary>
        public WindowMultiIMViewModel()
            : base("WindowMultiIM", true)
        {

            if(!UIHelper.IsInDesignTime)
            {
                LoginSession.Instance.PackageManager.InstalledPackageChanged +=
                    new EventHandler<InstalledPackageChangedEventArgs>(packageManager_InstalledPackageChanged);

                registerIxneviaFriendshipRequestsBubblicons();
            }

            CloseWindowSequence = eCloseWindowSequence.Close;
        }

        /// <summary>
        /// Must run once after construction. Nothing is built in design time, so the selector
        /// dictionary and commands stay null there.
        /// </summary>
        internal void InitializeUI()
        {
            if(!UIHelper.IsInDesignTime)
            {
                initializeIMServiceSelectorViewModels();
                initializeCommands();
            }
        }
        #endregion

        #region IMServiceSelectorViewModels Initialization
        /// <summary>
        /// Order matters: selectors must exist before saved states can check them, and the checks
        /// are applied with no per-service update so that a single first-initialization pass builds
        /// all tab view models.
        /// </summary>
        private void initializeIMServiceSelectorViewModels()
        {
            IMServiceSelectorViewModels = new Dictionary<eIMServiceID, IMServiceSelectorViewModel>();
            
            createIMServiceSelectorViewModels();
            initializeIMServiceSelectorsIsCheckedState();
            updateIMViewModelsAccordingToIMSelectors(true);
        }

        /// <summary>
        /// Configured names replace the defaults entirely rather than adding to them. A name that
        /// is not an eIMServiceID member makes Enum.Parse throw, and a repeated name makes
        /// Dictionary.Add throw, so the list must hold distinct valid names.
        /// </summary>
        private void createIMServiceSelectorViewModels()
        {
            StringCollection availableIMServices = k_DefaultAvailableIMServices;
            if(LoginSession.Instance.SettingsManager.IxneviaConfiguration.MultiIMConfiguration != null &&
               LoginSession.Instance.SettingsManager.IxneviaConfiguration.MultiIMConfiguration.AvailableServices != null)
            {
                availableIMServices = LoginSession.Instance.SettingsManager.IxneviaConfiguration.MultiIMConfiguration.AvailableServices; 
            }

            foreach(string availableIMService in availableIMServices)
            {
                eIMServiceID imService = (eIMServiceID)Enum.Parse(typeof(eIMServiceID), availableIMService);
                IMServiceSelectorViewModels.Add(imService, new IMServiceSelectorViewModel(imService));
            }
        }

        /// <summary>
        /// An empty saved list is replaced with a clone of the setting's default value before use.
        /// Saved names that are not enum members are skipped, and ActivateAnAvailableIMService
        /// ignores services that are not in the selector dictionary, so stale settings cannot add a
        /// tab.
        /// </summary>
        private void initializeIMServiceSelectorsIsCheckedState()
        {
            if(SettingsBL.StaticGeneral.IMServiceSelectorsCheckedStates.Value.Count == 0)
            {
                SettingsBL.StaticGeneral.IMServiceSelectorsCheckedStates.Value = SettingsBL.StaticGeneral.IMServiceSelectorsCheckedStates.CloneDefaultValue();
            }

            StringCollection activeIMServices =
                SettingsBL.StaticGeneral.IMServiceSelectorsCheckedStates.Value;

            foreach(string activeIMService in activeIMServices)
            {
                if(Enum.IsDefined(typeof(eIMServiceID), activeIMService))
                {
                    eIMServiceID imService = (eIMServiceID)Enum.Parse(typeof(eIMServiceID), activeIMService);
                    ActivateAnAvailableIMService(imService, false);
                }
            }
        }
        #endregion

        /// <summary>
        /// Parameterless form used by commands and activation; it always takes the non-initial path
        /// that picks a selection and may raise the error flag.
        /// </summary>
        private void updateIMViewModelsAccordingToIMSelectors()
        {
            updateIMViewModelsAccordingToIMSelectors(false);
        }

        /// <summary>
        /// The promo area is forwarded to the base class only when a tab is selected, logged in and
        /// not in PromoSwitching state. The target and window name are kept either way so the
        /// parameterless overload can forward them once those conditions hold.
        /// </summary>
        public override void PromoViewAreaReady(ePromoLayerViewTargetType i_ViewTarget, string i_WindowName)
        {
            m_ViewTarget = i_ViewTarget;
            m_WindowName = i_WindowName;

            if(SelectedIMViewModel != null && (SelectedIMViewModel.IMLoginState == eViewLoginState.LoggedIn && SelectedIMViewModel.IMViewState != eViewStates.PromoSwitching))
            {
                base.PromoViewAreaReady(m_ViewTarget, m_WindowName);
            }
        }

        /// <summary>
        /// Replays the last values stored by the override; does nothing if the override has not yet
        /// been called with a non-empty window name.
        /// </summary>
        public void PromoViewAreaReady()
        {
            if (!string.IsNullOrEmpty(m_WindowName))
            {
                base.PromoViewAreaReady(m_ViewTarget, m_WindowName);
            }
        }

        #region IMViewModels Management
        /// <summary>
        /// Reconciles tab view models with the checked selectors. Existing view models are reused
        /// by service ID, missing ones are created, and ones whose selector is now unchecked get
        /// Disconnect. Example: current tabs {ImIxnevia, Skype}, checked {ImIxnevia, Steam} gives
        /// ImIxnevia reused, Steam created and Skype disconnected. The checked IDs are collected as
        /// strings so they can be saved to settings.
        /// </summary>
        private void updateIMViewModelsAccordingToIMSelectors(bool i_FirstInitialization)
        {
            // IMViewModels is null on the first call, so an empty dictionary stands in and every
            // checked service is created new.
            Dictionary<eIMServiceID, BaseIMViewModel> currentIMViewModels =
                (IMViewModels ?? new Dictionary<eIMServiceID, BaseIMViewModel>());

            var checkedImServiceIDs = new StringCollection();
            var newIMViewModels = new Dictionary<eIMServiceID, BaseIMViewModel>();

            // Create new IM VMs in the right order.
            foreach(IMServiceSelectorViewModel imSelectorViewModel in ActiveIMServiceSelectorViewModels)
            {
                eIMServiceID imService = imSelectorViewModel.IMServiceID;
                checkedImServiceIDs.Add(imService.ToString());

                if(currentIMViewModels.ContainsKey(imService))
                {
                    newIMViewModels.Add(imService, currentIMViewModels[imService]);
                }
                else
                {
                    BaseIMViewModel newIMViewModel = createIMViewModel(imService);

                    // Only newly created view models are subscribed here, so a reused view model
                    // keeps the single subscription it got when it was created.
                    if(newIMViewModel.UsingIxneviaPromoViewModel != null)
                    {
                        newIMViewModel.UsingIxneviaPromoViewModel.AllIMServicesSelectedToParticipateInPromo += UsingIxneviaPromoViewModel_AllIMServicesSelectedToParticipateInPromo;
                    }

                    newIMViewModels.Add(imService, newIMViewModel);
                }
            }

            // Disconnect those no longer active.
            foreach(eIMServiceID inactiveIMService in currentIMViewModels.Keys)
            {
                if(!newIMViewModels.ContainsKey(inactiveIMService))
                {
                    currentIMViewModels[inactiveIMService].Disconnect();
                }
            }

            // On first initialization the new set is stored without choosing a selection, so
            // SelectedIMViewModel_Changed does not run and no tab is connected here. The saved
            // states are rewritten so that names dropped above do not linger in settings.
            if (i_FirstInitialization)
            {
                IMViewModels = newIMViewModels;
                SettingsBL.StaticGeneral.IMServiceSelectorsCheckedStates.Value = checkedImServiceIDs;
                SettingsBL.StaticGeneral.SaveAsync();
            }
            else
            {
                // Picks the first service that did not exist before, so a newly checked service
                // becomes the visible tab. In the earlier example Steam is selected. Each newly
                // added Skype tab also turns on Skype's connect-on-startup setting, unless Skype
                // is disabled.
                BaseIMViewModel imViewModelSelected = null;
                foreach(eIMServiceID service in newIMViewModels.Keys)
                {
                    if(!currentIMViewModels.ContainsKey(service))
                    {
                        if(imViewModelSelected == null)
                        {
                            imViewModelSelected = newIMViewModels[service];
                        }

                        if(newIMViewModels[service] is IMSkypeViewModel && !LoginSession.Instance.SkypeService.SkypeDisabled)
                        {
                            SettingsBL.StaticGeneral.SkypeSettingsPage_ConnectOnStartup.Value = true;
                            SettingsBL.StaticGeneral.SaveAsync();       
                        }
                    }
                }

                // With no new service, the first entry of the new set is selected instead.
                if(imViewModelSelected == null && newIMViewModels.Count > 0)
                {
                    imViewModelSelected = newIMViewModels.Values.ElementAt(0);
                }

                // A null selection here means every selector is unchecked. The old view models and
                // the saved checked states are kept, the error flag is raised and the selection is
                // cleared. Those removed view models have already been disconnected above.
                if (imViewModelSelected != null)
                {
                    ShouldShowErrorMessage = false;

                    IMViewModels = newIMViewModels;
                    SelectedIMViewModel = imViewModelSelected;

                    SettingsBL.StaticGeneral.IMServiceSelectorsCheckedStates.Value = checkedImServiceIDs;
                    SettingsBL.StaticGeneral.SaveAsync();
                }
                else
                {
                    ShouldShowErrorMessage = true;
                    SelectedIMViewModel = null;
                }
            }
            // Runs on both paths. After an error it sees the unchanged old set, so the width stays
            // as it was.
            updateWindowMinWidth();
        }

        /// <summary>
        /// Raised by a tab's promo view model; moves every tab that is waiting in PromoSwitching
        /// into PromoView at once, and leaves tabs in any other state unchanged.
        /// </summary>
        private void UsingIxneviaPromoViewModel_AllIMServicesSelectedToParticipateInPromo(object sender, EventArgs e)
        {
            foreach (BaseIMViewModel imViewModel in IMViewModels.Values)
            {
                if (imViewModel.IMViewState == eViewStates.PromoSwitching)
                {
                    imViewModel.IMViewState = eViewStates.PromoView;
                }
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Commands are plain relay commands that ignore their parameter.
        /// </summary>
        private void initializeCommands()
        {
            CommandManagementPanelButtonCloseClicked =
                new RelayCommand((param) => handleCommandManagementPanelButtonCloseClicked());
            CommandButtonManageIMServicesClicked = 
                new RelayCommand((param) => handleCommandButtonManageIMServicesClicked());
        }

        /// <summary>
        /// Closing the panel applies the selector changes. The panel stays open while the error
        /// flag is set, so the user must check at least one service before it can close.
        /// </summary>
        private void handleCommandManagementPanelButtonCloseClicked()
        {
            updateIMViewModelsAccordingToIMSelectors();
            if (!ShouldShowErrorMessage)
            {
                IsManagementPanelOpen = false;
            }
        }

        private void handleCommandButtonManageIMServicesClicked()
        {
            IsManagementPanelOpen = true;
        }
        #endregion

        #region Interactive Methods
        /// <summary>
        /// Does nothing if the service is not in the selector dictionary or is already checked.
        /// Pass false to only check the selector and leave the update to the caller, as
        /// initialization does before its single update.
        /// </summary>
        public void ActivateAnAvailableIMService(eIMServiceID i_IMServiceToActivate, bool i_ShouldUpdateIMViewModelsCollection = true)
        {
            if(IsIMServiceAvailable(i_IMServiceToActivate) && !IsIMServiceActive(i_IMServiceToActivate))
            {
                IMServiceSelectorViewModels[i_IMServiceToActivate].IsChecked = true;

                if(i_ShouldUpdateIMViewModelsCollection)
                {
                    updateIMViewModelsAccordingToIMSelectors();
                }
            }
        }
        
        /// <summary>
        /// An unavailable service is reported inactive rather than causing a missing-key lookup.
        /// </summary>
        public bool IsIMServiceActive(eIMServiceID i_IMServiceID)
        {
            return IsIMServiceAvailable(i_IMServiceID) && IMServiceSelectorViewModels[i_IMServiceID].IsChecked;
        }

        public bool IsIMServiceAvailable(eIMServiceID i_IMServiceID)
        {
            return IMServiceSelectorViewModels.ContainsKey(i_IMServiceID);
        }
        #endregion

        #region ReadOnly Properties
        /// <summary>
        /// Lazily filters the selector dictionary, so each enumeration reflects the current
        /// IsChecked values.
        /// </summary>
        public IEnumerable<IMServiceSelectorViewModel> ActiveIMServiceSelectorViewModels
        {
            get { return IMServiceSelectorViewModels.Values.Where(vm => vm.IsChecked); }
        }

        public bool IsAnyIMServiceSelectorViewModelActive
        {
            get
            {
                int numberOfActiveIMServiceSelectorViewModels = 
                    IMServiceSelectorViewModels.Values.Count(vm => vm.IsChecked);
                return numberOfActiveIMServiceSelectorViewModels > 0;
            }
        }

        /// <summary>
        /// Example: eight tabs give 330 + (8 - 6) * 41 = 412. The window is resized only when its
        /// current width equals the previous minimum, so a window sitting at its minimum grows or
        /// shrinks with it, while a window the user made wider keeps its width. The resize runs
        /// only when the window rectangle connection is usable.
        /// </summary>
        private void updateWindowMinWidth()
        {
            double prevMinWidth = WindowMinWidth;
            if (IMViewModels.Count <= 6)
            {
                WindowMinWidth = k_WindowDefaultMinWidth;
            }
            else
            {
                WindowMinWidth = k_WindowDefaultMinWidth + (IMViewModels.Count - 6) * k_TabMinWidth;
            }


            if(WindowProperties.WindowRectConnection.ValidForUse)
            {
                Rect currentWindowRect = WindowProperties.WindowRectConnection.GetWindowRect();
                if (currentWindowRect.Width == prevMinWidth)
                {
                    WindowProperties.WindowRectConnection.SetWindowRect(new Rect(currentWindowRect.X, currentWindowRect.Y, WindowMinWidth, currentWindowRect.Height));
                }
            }
        }
        #endregion

        #region ICommand Properties
        public ICommand CommandManagementPanelButtonCloseClicked { get; set; }
        public ICommand CommandButtonManageIMServicesClicked { get; set; }
        #endregion

        #region Properties
        public Dictionary<eIMServiceID, BaseIMViewModel> IMViewModels
        {
            get { return (Dictionary<eIMServiceID, BaseIMViewModel>)GetValue(IMViewModelsProperty); }
            set { SetValue(IMViewModelsProperty, value); }
        }

        // The IMViewModel that currently being displayed
        public BaseIMViewModel SelectedIMViewModel
        {
            get { return (BaseIMViewModel)GetValue(SelectedIMViewModelProperty); }
            set { SetValue(SelectedIMViewModelProperty, value); }
        }

        /// <summary>
        /// Connects the newly selected tab and records a view audit named after its service ID. A
        /// null value, which the error path sets, is ignored. WPF calls this only when the value
        /// actually changes, so re-assigning the already selected tab does not connect it again.
        /// </summary>
        private static void SelectedIMViewModel_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!UIHelper.IsInDesignTime && e.NewValue != null)
            {
                BaseIMViewModel newviewModel = e.NewValue as BaseIMViewModel;
                newviewModel.Connect();

                CommonWindowsManager.AuditWindowView("MultiIMTab_" + newviewModel.IMServiceID);
            }
        }

        public Dictionary<eIMServiceID, IMServiceSelectorViewModel> IMServiceSelectorViewModels
        {
            get { return (Dictionary<eIMServiceID, IMServiceSelectorViewModel>)GetValue(IMServiceSelectorViewModelsProperty); }
            set { SetValue(IMServiceSelectorViewModelsProperty, value); }
        }

        public bool IsManagementPanelOpen
        {
            get { return (bool)GetValue(IsManagementPanelOpenProperty); }
            set { SetValue(IsManagementPanelOpenProperty, value); }
        }

        public bool ShouldShowErrorMessage
        {
            get { return (bool)GetValue(ShouldShowErrorMessageProperty); }
            set { SetValue(ShouldShowErrorMessageProperty, value); }
        }

        public double WindowMinWidth
        {
            get { return (double)GetValue(WindowMinWidthProperty); }
            set { SetValue(WindowMinWidthProperty, value); }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Maps a service ID to its tab view model class. Any ID without a case returns null.
        /// </summary>
        private BaseIMViewModel createIMViewModel(eIMServiceID i_IMServiceID)
        {
            BaseIMViewModel vm = null;

            switch (i_IMServiceID)
            {
                case eIMServiceID.ImIxnevia:
                    vm = new IMIxneviaViewModel();
                    break;
                case eIMServiceID.Skype:
                    vm = new IMSkypeViewModel();
                    break;
                case eIMServiceID.Steam:
                    vm = new IMSteamViewModel();
                    break;
                case eIMServiceID.Facebook:
                    vm = new IMFacebookViewModel();
                    break;
                case eIMServiceID.XFire:
                    vm = new IMXFireViewModel();
                    break;
                case eIMServiceID.GTalk:
                    vm = new IMGTalkViewModel();
                    break;
                case eIMServiceID.Raptr:
                    vm = new IMRaptrViewModel();
                    break;
                case eIMServiceID.YahooMessenger:
                    vm = new IMYahooMessengerViewModel();
                    break;
            }
            return vm;
        }
        #endregion

        #region Packages Handling

        /// <summary>
        /// On uninstall, finds the first tab whose marketplace package ID matches the removed
        /// package, unchecks its selector and re-runs the reconciliation, which calls Disconnect on
        /// that tab, then also disconnects it from its service. If that tab was the only checked
        /// one, the reconciliation takes the error path and the old tab set stays in IMViewModels.
        /// The loop enumerates the dictionary captured before the update replaces IMViewModels, and
        /// break ends it after the first match.
        /// </summary>
        private void packageManager_InstalledPackageChanged(object sender, InstalledPackageChangedEventArgs e)
        {
            if (e.Operation == eInstallPackageOperation.Uninstall && IMViewModels != null)
            {
                foreach (BaseIMViewModel vm in IMViewModels.Values)
                {
                    if (!string.IsNullOrEmpty(vm.MarketPlacePackageID) && vm.MarketPlacePackageID.Equals(e.PackageId))
                    {
                        foreach (IMServiceSelectorViewModel service in ActiveIMServiceSelectorViewModels)
                        {
                            if( service.IMServiceID == vm.IMServiceID )
                                service.IsChecked = false;
                        }

                        updateIMViewModelsAccordingToIMSelectors(false);
                        vm.DisconnectFromService();

                        break;
                    }
                }
            }
        }
        #endregion

        //-- Ixnevia Friendship Request Bubblicons
        #region Ixnevia Friendship Request Bubblicons
        private BubbliconsManager BubbliconsManager
        {
            get { return ApplicationDataManager.Instance.ApplicationModel.BubbliconsManager; }
        }

        private IxneviaChatService ixneviaChatService
        {
            get { return LoginSession.Instance.IxneviaChatService; }
        }

        /// <summary>
        /// Registers the ImIxnevia badge in the IM services group and waits for the chat service
        /// state to change before listening for friend requests.
        /// </summary>
        private void registerIxneviaFriendshipRequestsBubblicons()
        {
            ApplicationDataManager.Instance.ApplicationModel.BubbliconsManager.RegisterService(eBubbliconServiceID.ImIxnevia.ToString(), eBubbliconGroups.IMServicesBubblicons);

            ixneviaChatService.PurplizerServiceModel.StateChanged += new EventHandler(PurplizerServiceModel_StateChanged);
        }

        /// <summary>
        /// Ready clears the signup hint and subscribes both friend-request events; disconnected
        /// removes those subscriptions and zeroes the badge. Removal with a new delegate works
        /// because delegates to the same method on the same instance compare equal. Each Ready adds
        /// one subscription and each Disconnected removes one.
        /// </summary>
        private void PurplizerServiceModel_StateChanged(object sender, EventArgs e)
        {
            ePurplizerServiceState purplizerState = ixneviaChatService.PurplizerServiceModel.State;
            switch (purplizerState)
            {
                case ePurplizerServiceState.PurplizerReady:
                    DeactivateIxneviaSignupGuidanceLayer();

                    ixneviaChatService.Notification_FriendRequestEvent += new EventHandler<AccountEventArgs>(ixneviaChatService_Notification_FriendRequestEvent);
                    ixneviaChatService.Notification_FriendRequestHandeledEvent += new EventHandler<AccountEventArgs>(ixneviaChatService_Notification_FriendRequestHandeledEvent);

                    break;

                case ePurplizerServiceState.PurplizerDisconnected:
                    ixneviaChatService.Notification_FriendRequestEvent -= new EventHandler<AccountEventArgs>(ixneviaChatService_Notification_FriendRequestEvent);
                    ixneviaChatService.Notification_FriendRequestHandeledEvent -= new EventHandler<AccountEventArgs>(ixneviaChatService_Notification_FriendRequestHandeledEvent);

                    BubbliconsManager.SetValue(eBubbliconServiceID.ImIxnevia.ToString(), 0);

                    break;
            }
        }

        /// <summary>
        /// Both friend-request events recompute the badge from the chat service's current list
        /// rather than incrementing it, so the count cannot drift.
        /// </summary>
        void ixneviaChatService_Notification_FriendRequestEvent(object sender, AccountEventArgs e)
        {
            updateFriendshipRequestsBubblicons();
        }

        void ixneviaChatService_Notification_FriendRequestHandeledEvent(object sender, AccountEventArgs e)
        {
            updateFriendshipRequestsBubblicons();
        }

        /// <summary>
        /// The badge shows how many buddies are waiting for this user's authorization; zero clears
        /// it.
        /// </summary>
        private void updateFriendshipRequestsBubblicons()
        {
            int incomngFriendRequestsCount = ixneviaChatService.BuddiesWaitingForMyAuthorization.Count();

            BubbliconsManager.SetValue(eBubbliconServiceID.ImIxnevia.ToString(), incomngFriendRequestsCount);
        }
        #endregion

        //-- Ixnevia Signup Guidance Layer Bubblicons
        #region Ixnevia Signup Guidance Layer Bubblicons
        private static readonly TimeSpan k_SignupGuidanceWaitingTimeToActivation = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Non-null only while a hint countdown is pending, which HandleIxneviaSignupGuidanceLayer
        /// uses to avoid starting a second timer.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_SignupGuidanceTimer = null;

        /// <summary>
        /// Starts a ten-second countdown only if the user has never signed in to the chat service,
        /// the hint was never handled and no countdown is already running. Repeated calls during
        /// the countdown do nothing.
        /// </summary>
        public void HandleIxneviaSignupGuidanceLayer()
        {
            if (!ixneviaChatService.HasUserEverSignedIn && !SettingsBL.StaticGuidanceLayer.GuidanceLayer_IxneviaSignup_Handled && m_SignupGuidanceTimer == null)
            {
                m_SignupGuidanceTimer = new System.Windows.Threading.DispatcherTimer();
                m_SignupGuidanceTimer.Interval = k_SignupGuidanceWaitingTimeToActivation;
                m_SignupGuidanceTimer.Tick += new EventHandler(m_SignupGuidanceTimer_Tick);
                m_SignupGuidanceTimer.Start();
            }
        }

        /// <summary>
        /// One-shot: the timer is stopped, unhooked and released before anything else, so a later
        /// HandleIxneviaSignupGuidanceLayer call may start a new countdown. The handled flag is
        /// checked again because it may have been set during the wait, for example by
        /// DeactivateIxneviaSignupGuidanceLayer.
        /// </summary>
        void m_SignupGuidanceTimer_Tick(object sender, EventArgs e)
        {
            m_SignupGuidanceTimer.Stop();
            m_SignupGuidanceTimer.Tick -= m_SignupGuidanceTimer_Tick;
            m_SignupGuidanceTimer = null;

            if (!SettingsBL.StaticGuidanceLayer.GuidanceLayer_IxneviaSignup_Handled.Value)
            {
                // Registers the hint as a guidance-layer badge with count 1 and records that it
                // was shown, which DeactivateIxneviaSignupGuidanceLayer requires before it clears
                // anything.
                BubbliconsManager.RegisterService(eBubbliconServiceID.IxneviaSignupGuidanceLayer.ToString(), eBubbliconGroups.GuidanceLayers);

                BubbliconsManager.SetValue(eBubbliconServiceID.IxneviaSignupGuidanceLayer.ToString(), 1);

                SettingsBL.StaticGuidanceLayer.GuidanceLayer_IxneviaSignup_Activated.Value = true;
                SettingsBL.StaticGuidanceLayer.SaveAsync();
            }
        }

        /// <summary>
        /// Called when the chat service becomes ready. Besides marking the hint handled, it returns
        /// the ImIxnevia tab, if present, to normal view and zeroes the hint badge.
        /// </summary>
        public void DeactivateIxneviaSignupGuidanceLayer()
        {
            // The hint is cleared only if it was shown and not yet handled. Marking it handled
            // stops it being scheduled again by HandleIxneviaSignupGuidanceLayer.
            if (SettingsBL.StaticGuidanceLayer.GuidanceLayer_IxneviaSignup_Activated && !SettingsBL.StaticGuidanceLayer.GuidanceLayer_IxneviaSignup_Handled)
            {
                if (IMViewModels != null && IMViewModels.ContainsKey(eIMServiceID.ImIxnevia))
                {
                    (IMViewModels[eIMServiceID.ImIxnevia] as IMIxneviaViewModel).IMViewState = eViewStates.NormalView;
                }

                BubbliconsManager.SetValue(eBubbliconServiceID.IxneviaSignupGuidanceLayer.ToString(), 0);

                SettingsBL.StaticGuidanceLayer.GuidanceLayer_IxneviaSignup_Handled.Value = true;
                SettingsBL.StaticGuidanceLayer.SaveAsync();
                
            }
        }
        #endregion
    }
}
