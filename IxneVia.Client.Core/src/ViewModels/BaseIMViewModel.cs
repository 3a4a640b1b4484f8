/*
 * Abstract WPF view model shared by instant-messaging service views. It exposes login, view state,
 * buddy list, selection and friendship-request data as dependency properties, and leaves
 * connecting, disconnecting and the buddy source to subclasses. The constructor wraps the
 * subclass's buddy dictionary in a collection view, filtered by FilterStringPattern through a 150
 * ms debounce timer and sorted by offline state and then display name. When IMViewState reaches
 * Connected, the view either switches to ViewingState to show the promo or tells the shared
 * multi-IM view model that the promo area is ready. Changes to a selection dictionary of unique
 * objects rebuild a typed SelectedBuddies dictionary, which in turn calls the virtual voice-call
 * update hook.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Linq;
using System.Collections.Specialized;
using System.Windows.Threading;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.Client.Core.Data;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.Core.Commands;
using IxneVia.Client.Core.Utils;

namespace IxneVia.Client.Core.ViewModels
{
    public abstract class BaseIMViewModel : DependencyObject, INotifyPropertyChanged
    {
        #region Dependency Property Definitions

        /// <summary>
        /// Owner type used by every registration below, so all these properties belong to
        /// BaseIMViewModel and its subclasses.
        /// </summary>
        private static Type s_ThisType = typeof(BaseIMViewModel);

        public static readonly DependencyProperty CommandSetOnlineStatusProperty =
            DependencyProperty.Register("CommandSetOnlineStatus", typeof(ICommand), s_ThisType);
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof(string), s_ThisType);
        public static readonly DependencyProperty UserNameProperty =
            DependencyProperty.Register("UserName", typeof(string), s_ThisType);
        /// <summary>
        /// The change callback routes every IMViewState change into the promo handling in
        /// OnIMViewStateChanged.
        /// </summary>
        public static readonly DependencyProperty IMViewStateProperty =
            DependencyProperty.Register("IMViewState", typeof(eViewStates), s_ThisType,
            new PropertyMetadata(IMViewState_Changed));
        public static readonly DependencyProperty CommandLoginButtonClickedProperty =
            DependencyProperty.Register("CommandLoginButtonClicked", typeof(ICommand), s_ThisType);
        public static readonly DependencyProperty CommandUsingIxneviaPromoContinueButtonClickedProperty =
            DependencyProperty.Register("CommandUsingIxneviaPromoContinueButtonClicked", typeof(ICommand), s_ThisType);
        public static readonly DependencyProperty IMLoginStateProperty =
            DependencyProperty.Register("IMLoginState", typeof(eViewLoginState), s_ThisType);
        public static readonly DependencyProperty IMViewStateControlStyleProperty =
            DependencyProperty.Register("IMViewStateControlStyle", typeof(Style), s_ThisType);
        public static readonly DependencyProperty IMServiceToggableIconStyleProperty =
            DependencyProperty.Register("IMServiceToggableIconStyle", typeof(Style), s_ThisType);
        public static readonly DependencyProperty BuddiesProperty =
            DependencyProperty.Register("Buddies", typeof(ICollectionView), s_ThisType);
        /// <summary>
        /// The change callback moves the CollectionChanged subscription from the old selection
        /// dictionary to the new one.
        /// </summary>
        public static readonly DependencyProperty SelectedBuddiesIUniqueProperty =
            DependencyProperty.Register("SelectedBuddiesIUnique", typeof(BOCDictionary<IUniqueObject>), s_ThisType,
            new PropertyMetadata(SelectedBuddiesIUnique_Changed));
        /// <summary>
        /// The default is one dictionary created once at registration. WPF hands that same default
        /// to every instance that has not set its own value. The change callback never lets the
        /// value stay null.
        /// </summary>
        public static readonly DependencyProperty SelectedBuddiesProperty =
            DependencyProperty.Register("SelectedBuddies", typeof(BOCDictionary<ICSAccount>),
            s_ThisType, new PropertyMetadata(new BOCDictionary<ICSAccount>(), SelectedBuddies_Changed));
        public static readonly DependencyProperty LoggedInUserProperty =
            DependencyProperty.Register("LoggedInUser", typeof(ICSAccount), s_ThisType);
        /// <summary>
        /// Defaults to string.Empty, so the filter shows every buddy until text is typed. Each
        /// change restarts the debounce timer.
        /// </summary>
        public static readonly DependencyProperty FilterStringPatternProperty =
            DependencyProperty.Register("FilterStringPattern", typeof(string),
            s_ThisType, new PropertyMetadata(string.Empty, FilterStringPattern_Changed));
        public static readonly DependencyProperty FriendshipRequestsProperty =
            DependencyProperty.Register("FriendshipRequests", typeof(ObservableCollection<ICSAccount>),
            s_ThisType);
        public static readonly DependencyProperty SelectedFriendshipRequestProperty =
            DependencyProperty.Register("SelectedFriendshipRequest", typeof(ICSAccount), s_ThisType);
        public static readonly DependencyProperty BuddylistViewStateProperty =
            DependencyProperty.Register("BuddylistViewState", typeof(eIMBuddylistViewState), s_ThisType);
        public static readonly DependencyProperty CommandToggleBuddylistViewStateProperty =
            DependencyProperty.Register("CommandToggleBuddylistViewState", typeof(ICommand), s_ThisType);
        public static readonly DependencyProperty CommandAddFriendButtonClickedProperty =
            DependencyProperty.Register("CommandAddFriendButtonClicked", typeof(ICommand), s_ThisType);

        #endregion

        #region Properties

        public ICommand CommandSetOnlineStatus
        {
            get { return (ICommand)GetValue(CommandSetOnlineStatusProperty); }
            set { SetValue(CommandSetOnlineStatusProperty, value); }
        }

        /// <summary>
        /// Cycles the logged-in user's status Online → Away → Busy → Online. For example, Away
        /// becomes Busy. Any other current status falls through the switch and sends
        /// default(eOnlineStatus). AccountServiceBase must be set and must implement
        /// IBuddiesService.
        /// </summary>
        public void CommandSetOnlineStatusExecuted(object i_Paramaters)
        {
            eOnlineStatus newOnlineStatus = default(eOnlineStatus);
            switch (AccountServiceBase.Model.LoggedInUser.OnlineStatus)
            {
                case eOnlineStatus.Online: newOnlineStatus = eOnlineStatus.Away; break;
                case eOnlineStatus.Away: newOnlineStatus = eOnlineStatus.Busy; break;
                case eOnlineStatus.Busy: newOnlineStatus = eOnlineStatus.Online; break;
            }
            (AccountServiceBase as IBuddiesService).SetOnlineStatus(newOnlineStatus);
        }

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        public string UserName
        {
            get { return (string)GetValue(UserNameProperty); }
            set { SetValue(UserNameProperty, value); }
        }

        public eViewStates IMViewState
        {
            get { return (eViewStates)GetValue(IMViewStateProperty); }
            set { SetValue(IMViewStateProperty, value); }
        }

        /// <summary>
        /// Static WPF callback that forwards to the instance virtual, so subclasses can extend the
        /// reaction by overriding OnIMViewStateChanged.
        /// </summary>
        private static void IMViewState_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BaseIMViewModel vm = d as BaseIMViewModel;
            vm.OnIMViewStateChanged(e);
        }

        protected virtual void OnIMViewStateChanged(DependencyPropertyChangedEventArgs i_DPChangedEventArgs)
        {
            // Leaving ViewingState is skipped because the promo's Continue handler already bumps
            // the counter and signals the promo area itself. Running the check again would repeat
            // that work.
            if ((eViewStates)i_DPChangedEventArgs.OldValue != eViewStates.ViewingState)
            {
                handleShouldShowUsingIxneviaPromo();
            }
        }

        /// <summary>
        /// Runs only when IMViewState is Connected. With the promo feature flag, it either switches
        /// to ViewingState or counts the login and signals readiness. Without the flag, it only
        /// signals readiness, so MultiIMVM hears from every connected service either way.
        /// </summary>
        private void handleShouldShowUsingIxneviaPromo()
        {
            // Bitwise test of a flags enum: true only when the PromoteIxnevia bit is set, whatever
            // other features are present.
            if (AccountServiceBase != null &&
                (AccountServiceBase.IMServiceFeatures & eIMServiceFeatures.PromoteIxnevia) == eIMServiceFeatures.PromoteIxnevia)
            {
                //This account uses Ixnevia promo, we need to check if we need to show it.
                if (IMViewState == eViewStates.Connected)
                {
                    if (UsingIxneviaPromoViewModel.ShouldShowUsingIxneviaPromo)
                    {
                        // This reentrant set fires OnIMViewStateChanged again with old value
                        // Connected. The nested call sees IMViewState is no longer Connected and
                        // does nothing.
                        IMViewState = eViewStates.ViewingState;
                    }
                    else
                    {
                        UsingIxneviaPromoViewModel.IncreaseIMServiceLoginCounter();
                        ApplicationDataManager.Instance.ApplicationModel.ViewModelsManager.MultiIMVM.PromoViewAreaReady();
                    }
                }
            }
            else
            {
                //We also need to call if there is no promoview att all.
                if (IMViewState == eViewStates.Connected)
                {
                    ApplicationDataManager.Instance.ApplicationModel.ViewModelsManager.MultiIMVM.PromoViewAreaReady();
                }
            }
        }

        public ICommand CommandLoginButtonClicked
        {
            get { return (ICommand)GetValue(CommandLoginButtonClickedProperty); }
            set { SetValue(CommandLoginButtonClickedProperty, value); }
        }

        /// <summary>
        /// Expects an object array whose item 0 is the account name and item 1 is the PasswordBox
        /// itself. The box is passed because PasswordBox.Password is not a dependency property and
        /// cannot be bound.
        /// </summary>
        private void CommandLoginButtonClickedExecuted(object i_Paramaters)
        {
            object[] parameter = i_Paramaters as object[];
            string accountName = parameter[0] as string;
            string password = (parameter[1] as PasswordBox).Password;

            OnLoginButtonClicked(accountName, password);
        }

        protected virtual void OnLoginButtonClicked(string i_AccountName, string i_Password)
        {
        }

        public ICommand CommandUsingIxneviaPromoContinueButtonClicked
        {
            get { return (ICommand)GetValue(CommandUsingIxneviaPromoContinueButtonClickedProperty); }
            set { SetValue(CommandUsingIxneviaPromoContinueButtonClickedProperty, value); }
        }

        /// <summary>
        /// Sets Connected first. The old value is ViewingState, so OnIMViewStateChanged skips the
        /// promo check, and this method counts the login, submits the choices and signals readiness
        /// itself.
        /// </summary>
        private void commandUsingIxneviaPromoContinueButtonClickedExecuted()
        {
            IMViewState = eViewStates.Connected;
            UsingIxneviaPromoViewModel.IncreaseIMServiceLoginCounter();
            UsingIxneviaPromoViewModel.SubmitUserChoices();
            ApplicationDataManager.Instance.ApplicationModel.ViewModelsManager.MultiIMVM.PromoViewAreaReady();
        }

        public UsingIxneviaPromoViewModel UsingIxneviaPromoViewModel { get; set; }

        internal AccountServiceBase AccountServiceBase
        {
            get { return m_AccountServiceBase; }
            // The promo view model is created only when the service has the PromoteIxnevia flag.
            // Otherwise UsingIxneviaPromoViewModel keeps whatever value it already had.
            set 
            { 
                m_AccountServiceBase = value;
                if ((AccountServiceBase.IMServiceFeatures & eIMServiceFeatures.PromoteIxnevia) == eIMServiceFeatures.PromoteIxnevia)
                {
                    UsingIxneviaPromoViewModel = new UsingIxneviaPromoViewModel(AccountServiceBase.ServiceName, AccountServiceBase.PrettyServiceName);
                }
            }
        }

        public virtual eViewLoginState IMLoginState
        {
            get { return (eViewLoginState)GetValue(IMLoginStateProperty); }
            set { SetValue(IMLoginStateProperty, value); }
        }

        public Style IMViewStateControlStyle
        {
            get { return (Style)GetValue(IMViewStateControlStyleProperty); }
            set { SetValue(IMViewStateControlStyleProperty, value); }
        }

        public Style IMServiceToggableIconStyle
        {
            get { return (Style)GetValue(IMServiceToggableIconStyleProperty); }
            set { SetValue(IMServiceToggableIconStyleProperty, value); }
        }

        public ICollectionView Buddies
        {
            get { return (ICollectionView)GetValue(BuddiesProperty); }
            set { SetValue(BuddiesProperty, value); }
        }

        public BOCDictionary<IUniqueObject> SelectedBuddiesIUnique
        {
            get { return (BOCDictionary<IUniqueObject>)GetValue(SelectedBuddiesIUniqueProperty); }
            set { SetValue(SelectedBuddiesIUniqueProperty, value); }
        }

        /// <summary>
        /// Design-time instances skip wiring so the designer does not attach collection handlers.
        /// </summary>
        private static void SelectedBuddiesIUnique_Changed(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            if (UIHelper.IsInDesignTime)
            {
                return;
            }

            BaseIMViewModel baseIMViewModel = o as BaseIMViewModel;
            BOCDictionary<IUniqueObject> previousSelectedBuddiesIUnique = args.OldValue as BOCDictionary<IUniqueObject>;
            BOCDictionary<IUniqueObject> newSelectedBuddiesIUnique = args.NewValue as BOCDictionary<IUniqueObject>;

            baseIMViewModel.unRegisterBuddiesIUniqueToCollectionChangedEvent(previousSelectedBuddiesIUnique);
            baseIMViewModel.registerBuddiesIUniqueToCollectionChangedEvent(newSelectedBuddiesIUnique);
        }

        private void registerBuddiesIUniqueToCollectionChangedEvent(BOCDictionary<IUniqueObject> i_BuddiesIUnique)
        {
            if (i_BuddiesIUnique != null)
            {
                i_BuddiesIUnique.CollectionChanged += SelectedBuddies_CollectionChanged;
            }
        }

        private void unRegisterBuddiesIUniqueToCollectionChangedEvent(BOCDictionary<IUniqueObject> i_BuddiesIUnique)
        {
            if (i_BuddiesIUnique != null)
            {
                i_BuddiesIUnique.CollectionChanged -= SelectedBuddies_CollectionChanged;
            }
        }

        /// <summary>
        /// Rebuilds the typed selection from the unique-object selection, keeping only the
        /// ICSAccount items. The new instance triggers SelectedBuddies_Changed and so the
        /// voice-call update.
        /// </summary>
        void SelectedBuddies_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (SelectedBuddies != null)
            {
                SelectedBuddies = new BOCDictionary<ICSAccount>(SelectedBuddiesIUnique.OfType<ICSAccount>());
            }
        }

        public BOCDictionary<ICSAccount> SelectedBuddies
        {
            get { return (BOCDictionary<ICSAccount>)GetValue(SelectedBuddiesProperty); }
            set { SetValue(SelectedBuddiesProperty, value); }
        }

        /// <summary>
        /// Null is never kept. It is replaced by an empty dictionary, and that reassignment
        /// re-enters this callback with a non-null value, which then calls
        /// updateVoiceCallOptionsOnSelectedBuddies.
        /// </summary>
        private static void SelectedBuddies_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (UIHelper.IsInDesignTime)
            {
                return;
            }
            var s = d as BaseIMViewModel;
            if (e.NewValue != null)
            {
                s.updateVoiceCallOptionsOnSelectedBuddies();
            }
            else
            {
                s.SelectedBuddies = new BOCDictionary<ICSAccount>();
            }
        }

        /// <summary>
        /// Hook for subclasses, called after each non-null assignment to SelectedBuddies. The base
        /// does nothing.
        /// </summary>
        protected virtual void updateVoiceCallOptionsOnSelectedBuddies()
        {
        }

        public ICSAccount LoggedInUser
        {
            get { return (ICSAccount)GetValue(LoggedInUserProperty); }
            set { SetValue(LoggedInUserProperty, value); }
        }

        public string FilterStringPattern
        {
            get { return (string)GetValue(FilterStringPatternProperty); }
            set { SetValue(FilterStringPatternProperty, value); }
        }

        private static void FilterStringPattern_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BaseIMViewModel)d).onFilterBuddiesTextChanged();
        }

        public ObservableCollection<ICSAccount> FriendshipRequests
        {
            get { return (ObservableCollection<ICSAccount>)GetValue(FriendshipRequestsProperty); }
            set { SetValue(FriendshipRequestsProperty, value); }
        }

        public ICSAccount SelectedFriendshipRequest
        {
            get { return (ICSAccount)GetValue(SelectedFriendshipRequestProperty); }
            set { SetValue(SelectedFriendshipRequestProperty, value); }
        }

        public eIMBuddylistViewState BuddylistViewState
        {
            get { return (eIMBuddylistViewState)GetValue(BuddylistViewStateProperty); }
            set { SetValue(BuddylistViewStateProperty, value); }
        }

        public ICommand CommandToggleBuddylistViewState
        {
            get { return (ICommand)GetValue(CommandToggleBuddylistViewStateProperty); }
            set { SetValue(CommandToggleBuddylistViewStateProperty, value); }
        }

        public ICommand CommandAddFriendButtonClicked
        {
            get { return (ICommand)GetValue(CommandAddFriendButtonClickedProperty); }
            set { SetValue(CommandAddFriendButtonClickedProperty, value); }
        }

        #endregion

        #region Methods
        /// <summary>
        /// The order matters: Buddies must exist before the filter and sort descriptions are
        /// attached to it.
        /// </summary>
        public BaseIMViewModel()
        {
            // modelBuddies is an abstract property read here, before any derived constructor body
            // has run. An override must already be able to return its collection at this point.
            Buddies = new ListCollectionView(modelBuddies);
            initializeBuddiesFilter();
            addBuddiesSortDescriptions(Buddies.SortDescriptions);

            // Style keys come from the subclass. TryFindResource returns null when a key is
            // missing, which leaves the style property null.
            IMViewStateControlStyle = Application.Current.TryFindResource(IMViewStateControlStyleName) as Style;
            IMServiceToggableIconStyle = Application.Current.TryFindResource(IMServiceToggableIconStyleName) as Style;

            CommandLoginButtonClicked = new RelayCommand(param => CommandLoginButtonClickedExecuted(param));
            CommandUsingIxneviaPromoContinueButtonClicked = new RelayCommand(param => commandUsingIxneviaPromoContinueButtonClickedExecuted());
        }

        /// <summary>
        /// Reaching Connected here goes through OnIMViewStateChanged, so the promo handling runs as
        /// part of initialization.
        /// </summary>
        protected virtual void executeViewStateInitializationLogic()
        {
            if (IsConnectedToService)
            {
                IMViewState = eViewStates.Connected;
            }
        }

        private void initializeBuddiesFilter()
        {
            // The timer runs on this object's Dispatcher, so Tick and the Refresh it causes happen
            // on the UI thread that owns the view.
            m_FilterTimer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher);
            m_FilterTimer.Interval = TimeSpan.FromMilliseconds(150);
            m_FilterTimer.Tick += onfilterTimerElapsed;
            m_FilterTimer.Stop();

            Buddies.Filter = FilterMessengerEntitiesInList;
        }

        /// <summary>
        /// Debounce: each keystroke restarts the 150 ms wait. Typing "abc" with 100 ms between keys
        /// gives a single Refresh 150 ms after the "c".
        /// </summary>
        private void onFilterBuddiesTextChanged()
        {
            m_FilterTimer.Stop();
            m_FilterTimer.Start();
        }

        private void onfilterTimerElapsed(object sender, EventArgs e)
        {
            // Stopping makes the timer fire once per burst of typing instead of every 150 ms.
            m_FilterTimer.Stop();
            Buddies.Refresh();
        }

        private bool FilterMessengerEntitiesInList(object obj)
        {
            // The view's items are cast directly, so every item in modelBuddies must be an
            // ICSAccount.
            ICSAccount ims = (ICSAccount)obj;
            if (string.IsNullOrEmpty(FilterStringPattern))
            {
                return true;
            }

            // Case-insensitive substring match done by lowering both sides. The pattern "Ann"
            // matches the display name "joanna".
            return ims.DisplayName.ToLower().Contains(FilterStringPattern.ToLower());
        }

        // Code for sorting by buddy status - OFFLINE last
        protected virtual void addBuddiesSortDescriptions(SortDescriptionCollection i_SortDescriptions)
        {
            // The boolean key sorts false before true, which puts online buddies first.
            i_SortDescriptions.Add(new SortDescription("IsOffline", ListSortDirection.Ascending));
            // Ties within each online group are ordered by display name. Overrides may add or
            // replace these descriptions.
            i_SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
        }

        public void DisconnectFromService()
        {
            if (AccountServiceBase != null)
            {
                AccountServiceBase.SignOut();
            }
        }

        /// <summary>
        /// The order here: detach the filter timer handler, stop listening to the selection
        /// dictionary, then let the subclass disconnect. The DisconnectFromService method is what
        /// signs the account out.
        /// </summary>
        public void Disconnect()
        {
            if (m_FilterTimer != null)
            {
                m_FilterTimer.Tick -= onfilterTimerElapsed;
            }

            unRegisterBuddiesIUniqueToCollectionChangedEvent(SelectedBuddiesIUnique);

            doDisconnect();
        }

        public void Connect()
        {
            doConnectToService();
        }

        /// <summary>
        /// Source collection wrapped by the Buddies view in the constructor.
        /// </summary>
        protected abstract BOCDictionary<ICSAccount> modelBuddies { get; }
        public abstract string MarketPlacePackageID { get; }
        public abstract eIMServiceID IMServiceID { get; }
        protected abstract string IMViewStateControlStyleName { get; }
        protected abstract string IMServiceToggableIconStyleName { get; }
        /// <summary>
        /// Read by executeViewStateInitializationLogic to decide whether to enter Connected.
        /// </summary>
        protected abstract bool IsConnectedToService { get; }

        protected abstract void doConnectToService();
        /// <summary>
        /// Called last by Disconnect, after the base has released its own event handlers.
        /// </summary>
        protected abstract void doDisconnect();
        #endregion

        #region Fields
        protected DispatcherTimer m_FilterTimer;
        private AccountServiceBase m_AccountServiceBase;
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// PropertyChanged.Target is the target of the last subscribed handler. If that target is a
        /// DispatcherObject on another thread, the whole event is posted to its dispatcher
        /// asynchronously. Otherwise, including static handlers with a null target, it is raised on
        /// the calling thread.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                var dispatcherObject = PropertyChanged.Target as DispatcherObject;
                var e = new PropertyChangedEventArgs(propertyName);

                if (dispatcherObject != null && !dispatcherObject.Dispatcher.CheckAccess())
                {
                    dispatcherObject.Dispatcher.BeginInvoke(PropertyChanged, this, e);
                }
                else
                {
                    // we want to alert that a simple property has changed  
                    PropertyChanged(this, e);
                }
            }
        }
        #endregion
    }
}
