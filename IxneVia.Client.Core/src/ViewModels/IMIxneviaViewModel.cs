/*
 * Drives the chat service's instant-messaging panel: the buddy list, incoming friend requests, the
 * login form and the connection messages. The constructor wires relay commands to private handlers
 * and subscribes to chat-service and login-service events, so later changes to the buddy
 * collection, to pending requests and to the connection status reach the bindable properties.
 * Friend requests are held in a local collection: it is filled once from the service, grows as
 * request events arrive and shrinks as requests are handled. The IMLoginState override, the login
 * result switch and the connection-status handler together decide which login message the view
 * shows.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using IxneVia.Client.Core.Actions;
using IxneVia.Client.Core.Commands;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.Core.Managers;
using System.ComponentModel;
using IxneVia.Client.Core.Windows;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.DataStructures;
using System.Collections.Specialized;
using IxneVia.Client.BL.PurplizerAdapters;
using IxneVia.Client.BL.RaptrChatAdapters;
using IxneVia.Client.BL.IxneviaChatAdapters;

namespace IxneVia.Client.Core.ViewModels
{
    public class IMIxneviaViewModel : BaseIMPurplizerViewModel
	{
        #region Infra

        /// <summary>
        /// Owner type passed to every DependencyProperty registration below.
        /// </summary>
        static readonly Type s_ThisType = typeof(IMIxneviaViewModel);

        protected override string IMViewStateControlStyleName { get { return "StyleIMControlIMViewStates_Ixnevia"; } }
        protected override string IMServiceToggableIconStyleName { get { return "StyleMultiIMToggableServiceIcon_Ixnevia"; } }
		public override string MarketPlacePackageID { get { return "IxneviaChat"; } }
		public override IxneVia.BL.Interfaces.Enums.eIMServiceID IMServiceID { get { return IxneVia.BL.Interfaces.Enums.eIMServiceID.Ixnevia; } }

        /// <summary>
        /// Pulled from the login session on each read rather than stored in a field.
        /// </summary>
        private IxneVia.Client.BL.IxneviaChatAdapters.IxneviaChatService IxneviaChatService
        {
            get { return BL.LoginSession.Instance.IxneviaChatService; }
        }

        /// <summary>
        /// Hands the chat service to the base view model, which reads its model state in
        /// OnModelStateChanged.
        /// </summary>
        internal override IxneVia.Client.BL.PurplizerAdapters.PurplizerServiceBase PurplizerServiceBase
        {
            get { return IxneviaChatService; }
        }

        public IMIxneviaViewModel()
        {
            // Skipped in the designer, so design surfaces never touch the login session or
            // subscribe to its events.
            if (!UIHelper.IsInDesignTime)
            {
                // Initialize commands
                CommandToggleBuddylistViewState = new RelayCommand(new Action<object>(toggleBuddylistViewState));
                CommandFriendshipResponseButtonIgnorePressed = new RelayCommand (new Action<object>(friendshipRequestIgnored));
                CommandFriendshipResponseButtonAcceptPressed = new RelayCommand (new Action<object>(friendshipRequestAccepted));
                CommandAddFriendButtonClicked = new RelayCommand(new Action<object>(addFriendButtonClicked));
                CommandReconnectButtonClicked = new RelayCommand(new Action<object>(commandReconnectClickedExecuted)); 
                CommandEditProfile = new RelayCommand(new Action<object>(commandEditProfileClicked));
                CommandSwtichToLoginViewButtonClicked = new RelayCommand(new Action<object>(commandSwtichToLoginViewButtonClickedExecuted));

                // Initialize friendship requests
                initializeFriendshipRequests();
                // Friend requests are set up first, so FriendshipRequests exists before any
                // handler or later step reads it.
                initializeBuddylistEmptyState();

                // Initizlie IMBuddylistViewState
                BuddylistViewState = eIMBuddylistViewState.Buddylist;

                // Determine whether IMView will be in login / signup mode
                determineWhetherInLoginOrSignupViewState();

                // Start listening to connection state changes
                BL.LoginSession.Instance.LoginService.ConnectionStatusChanged += LoginService_ConnectionStatusChanged;
            }
        }

        /// <summary>
        /// If the buddy list has already arrived, the empty flag is computed at once; otherwise the
        /// received event computes it later. The collection-changed handler is attached in both
        /// cases, so additions and removals keep the flag current.
        /// </summary>
        private void initializeBuddylistEmptyState()
        {
            if (IxneviaChatService.BuddyListRceived)
            {
                updateIsBuddylistEmptyState();
            }
            else
            {
                IxneviaChatService.BuddyListReceivedChanged += IxneviaChatService_BuddyListReceivedChanged;
            }
            IxneviaChatService.Buddies.CollectionChanged += Buddies_CollectionChanged;
        }

        private void IxneviaChatService_BuddyListReceivedChanged(object sender, EventArgs e)
        {
            updateIsBuddylistEmptyState();
        }

        private void Buddies_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            updateIsBuddylistEmptyState();
        }

        private void updateIsBuddylistEmptyState()
        {
            // The flag only compares the current count with zero, so every handler can call this
            // again at any time without side effects.
            IsBuddylistEmpty = IxneviaChatService.Buddies.Count == 0;
        }

        private void initializeFriendshipRequests()
        {
            // Copies the service's waiting requests into a local observable collection that this
            // class then changes itself; with none waiting, nothing is selected.
            FriendshipRequests = new ObservableCollection<ICSAccount>(IxneviaChatService.BuddiesWaitingForMyAuthorization);
            if (FriendshipRequests.Count > 0)
            {
                SelectedFriendshipRequest = FriendshipRequests[0];
            }
            IxneviaChatService.Notification_FriendRequestEvent += IxneviaChatService_Notification_FriendRequestEvent;
            IxneviaChatService.Notification_FriendRequestHandeledEvent += IxneviaChatService_Notification_FriendRequestHandeledEvent;
        }

        /// <summary>
        /// The keys apply in order, and each later key only breaks ties left by the earlier ones.
        /// Streaming and playing sort descending; offline, pending authorization and display name
        /// sort ascending.
        /// </summary>
        protected override void addBuddiesSortDescriptions(SortDescriptionCollection i_SortDescriptions) 
        {
            i_SortDescriptions.Add(new SortDescription("CurrentlyStreaming", ListSortDirection.Descending));
            i_SortDescriptions.Add(new SortDescription("CurrentlyPlaying", ListSortDirection.Descending));
            i_SortDescriptions.Add(new SortDescription("IsOffline", ListSortDirection.Ascending));
            i_SortDescriptions.Add(new SortDescription("PendingAuthorization", ListSortDirection.Ascending));
            i_SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
        }

        /// <summary>
        /// Raised once a request has been handled. The index and the selection test are taken
        /// before the removal, since both change afterwards.
        /// </summary>
        private void IxneviaChatService_Notification_FriendRequestHandeledEvent(object sender, IxneVia.BL.Interfaces.EventArgs.AccountEventArgs e)
        {
            int friendRequestIndex = FriendshipRequests.IndexOf(e.Account);
            bool selectedInvitationIsHandled = object.ReferenceEquals(SelectedFriendshipRequest, e.Account);
            removeFriendshipRequest(e.Account);
            // Selection moves only if the handled request was the selected one and others remain.
            // Example: with [A, B, C] and B selected, B is at index 1, so A at index 0 becomes
            // selected. If A at index 0 is handled instead, index 0 is used and B becomes
            // selected. An account not in the list gives index -1, which also falls back to 0.
            if (selectedInvitationIsHandled && FriendshipRequests.Count() > 0)
            {
                int indexOfNextSelectedFriendshipRequest = friendRequestIndex > 0 ? friendRequestIndex - 1 : 0;
                SelectedFriendshipRequest = FriendshipRequests.ElementAt(indexOfNextSelectedFriendshipRequest);
            }
        }

        private void IxneviaChatService_Notification_FriendRequestEvent(object sender, IxneVia.BL.Interfaces.EventArgs.AccountEventArgs e)
        {
            // New requests go to the front of the list.
            FriendshipRequests.Insert(0, e.Account);
            // While the requests view is open, the selection is left alone so it does not jump
            // away from the request the user is looking at.
            if (BuddylistViewState != eIMBuddylistViewState.FriendshipRequests)
            {
                SelectedFriendshipRequest = FriendshipRequests[0]; 
            }
        }

        protected override void OnModelStateChanged()
        {
            base.OnModelStateChanged();
            // When credentials are rejected or the connection is missing or unstable, pending
            // requests are dropped from the local list. A null check covers a call that arrives
            // before the collection is created.
            if (PurplizerServiceBase.PurplizerServiceModel.State == IxneVia.BL.Interfaces.Enums.ePurplizerServiceState.CredentialsAreInvalid || 
                PurplizerServiceBase.PurplizerServiceModel.State == IxneVia.BL.Interfaces.Enums.ePurplizerServiceState.NoConnection ||
                PurplizerServiceBase.PurplizerServiceModel.State == IxneVia.BL.Interfaces.Enums.ePurplizerServiceState.UnstableConnection)
            {
                if (FriendshipRequests != null)
                    FriendshipRequests.Clear();
            }
        }

        #endregion

        private void toggleBuddylistViewState(object i_Parameter)
        {
            // Flips between the buddy list and the requests view; any other current state falls
            // back to the buddy list.
            eIMBuddylistViewState newState = eIMBuddylistViewState.Buddylist;
            switch (BuddylistViewState)
            {
                case eIMBuddylistViewState.Buddylist:
                    newState = eIMBuddylistViewState.FriendshipRequests;
                    break;
                case eIMBuddylistViewState.FriendshipRequests:
                    newState = eIMBuddylistViewState.Buddylist;
                    break;
            }
            BuddylistViewState = newState;
        }

        #region Determine whether IMView will be in login / signup mode

        private void determineWhetherInLoginOrSignupViewState()
        {
            // If user has never signed in, direct the user to the Logic / Signup form
            if (!IxneviaChatService.HasUserEverSignedIn)
            {
                IMViewState = IxneVia.BL.Interfaces.Enums.eViewStates.LoginViewState;
            }
        }

        #endregion
        
        #region Friendship Requests

        /// <summary>
        /// The command properties are dependency properties, so the view binds to them directly on
        /// this view model.
        /// </summary>
        public static readonly DependencyProperty CommandFriendshipResponseButtonIgnorePressedProperty =
            DependencyProperty.Register("CommandFriendshipResponseButtonIgnorePressed", typeof(ICommand), s_ThisType);

        public ICommand CommandFriendshipResponseButtonIgnorePressed
        {
            get { return (ICommand)GetValue(CommandFriendshipResponseButtonIgnorePressedProperty); }
            set { SetValue(CommandFriendshipResponseButtonIgnorePressedProperty, value); }
        }

        /// <summary>
        /// The command parameter must be the requesting account; any other value does nothing. The
        /// request is not removed here: removal happens when the service raises its handled event.
        /// </summary>
        private void friendshipRequestIgnored(object i_RequestSender)
        {
            ICSAccount account = i_RequestSender as ICSAccount;
            if (account != null)
            {
                IxneviaChatService.DenyBuddy(account);
            }
        }

        public static readonly DependencyProperty CommandFriendshipResponseButtonAcceptPressedProperty =
            DependencyProperty.Register("CommandFriendshipResponseButtonAcceptPressed", typeof(ICommand), s_ThisType);

        public ICommand CommandFriendshipResponseButtonAcceptPressed
        {
            get { return (ICommand)GetValue(CommandFriendshipResponseButtonAcceptPressedProperty); }
            set { SetValue(CommandFriendshipResponseButtonAcceptPressedProperty, value); }
        }

        /// <summary>
        /// Same pattern as ignoring: the service is told to authorize the account, and the list
        /// changes only when the handled notification arrives.
        /// </summary>
        private void friendshipRequestAccepted(object i_RequestSender)
        {
            ICSAccount account = i_RequestSender as ICSAccount;
            if (account != null)
            {
                IxneviaChatService.AuthorizeBuddy(account);
            }
        }

        /// <summary>
        /// Once the last request is gone, the panel returns to the buddy list so an empty requests
        /// view is not left showing.
        /// </summary>
        private void removeFriendshipRequest(ICSAccount i_RequestSender)
        {
            FriendshipRequests.Remove(i_RequestSender);
            if (FriendshipRequests.Count() == 0)
            {
                BuddylistViewState = eIMBuddylistViewState.Buddylist;
            }          
        }

        #endregion            

        private void addFriendButtonClicked(object i_RequestSender)
        {
            ActionBrowseToUri actionBrowseToUri =  new ActionBrowseToUri() { TargetTabName = "IxneviaAddFriends" };
            string username = AccountServiceBase.TryGetAutoLoginUserNameFromStoredCredentials();
            string password = AccountServiceBase.TryGetAutoLoginPasswordFromStoredCredentials();
            actionBrowseToUri.URL = "https://portal.example/Register/AddFriends.html?Username=" + Uri.EscapeDataString(username) + "&Key=" + IxneVia.Client.CommonUtils.SharedFramework.Utils.MD5HashUTF8(password);
            actionBrowseToUri.SupressPromotions = true;
            actionBrowseToUri.InvokeManual();
            
        }
        public static readonly DependencyProperty CommandEditProfileProperty =
        DependencyProperty.Register("CommandEditProfile", typeof(ICommand), s_ThisType);

        public ICommand CommandEditProfile
        {
            get { return (ICommand)GetValue(CommandEditProfileProperty); }
            set { SetValue(CommandEditProfileProperty, value); }
        }

        /// <summary>
        /// Opens the account site in a generic web-app window through the shared browser manager.
        /// </summary>
        private void commandEditProfileClicked(object i_Parameter)
        {
            WindowsManager.Instance.BrowserManagerObj.OpenWebAppWindow_OMT(typeof(WindowWebAppGeneric), IxneVia.BL.Interfaces.Enums.eWindowID.IxneviaChatAccountSite);
        }

        public static readonly DependencyProperty IsBuddylistEmptyProperty =
        DependencyProperty.Register("IsBuddylistEmpty", typeof(bool), s_ThisType);

        /// <summary>
        /// Kept in step with the service's buddy count by updateIsBuddylistEmptyState.
        /// </summary>
        public bool IsBuddylistEmpty
        {
            get { return (bool)GetValue(IsBuddylistEmptyProperty); }
            set { SetValue(IsBuddylistEmptyProperty, value); }
        }        

        public static readonly DependencyProperty CommandSwtichToLoginViewButtonClickedProperty =
            DependencyProperty.Register("CommandSwtichToLoginViewButtonClicked", typeof(ICommand), s_ThisType);
        public ICommand CommandSwtichToLoginViewButtonClicked
        {
            get { return (ICommand)GetValue(CommandSwtichToLoginViewButtonClickedProperty); }
            set { SetValue(CommandSwtichToLoginViewButtonClickedProperty, value); }
        }

        /// <summary>
        /// Leaves the login or signup view for the IM view and asks for fresh input; the
        /// IMLoginState setter may swap that for the no-connection message.
        /// </summary>
        private void commandSwtichToLoginViewButtonClickedExecuted(object i_Parameter)
        {
            IMViewState = IxneVia.BL.Interfaces.Enums.eViewStates.IMView;
            IMLoginState = IxneVia.BL.Interfaces.Enums.eViewLoginState.ReadyForNewInput;
        }

        public override IxneVia.BL.Interfaces.Enums.eViewLoginState IMLoginState 
        {
            get
            {
                return base.IMLoginState;
            }
            // Login states that invite input are replaced while the service is not connected.
            // Example: setting ReadyForNewInput while the status is Connecting stores
            // NoIxneviaConnectionMessage instead. All other values are passed through unchanged.
            set
            {
                if (value == IxneVia.BL.Interfaces.Enums.eViewLoginState.InvalidUsernameOrPasswordMessage ||
                    value == IxneVia.BL.Interfaces.Enums.eViewLoginState.ReadyForNewInput)
                {
                    if (BL.LoginSession.Instance.LoginService.ConnectionStatus == IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.NoConnection ||
                        BL.LoginSession.Instance.LoginService.ConnectionStatus == IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.Connecting)
                    {
                        value = IxneVia.BL.Interfaces.Enums.eViewLoginState.NoIxneviaConnectionMessage;
                    }
                }
                base.IMLoginState = value;
            }
        }

        public static readonly DependencyProperty CommandReconnectButtonClickedProperty =
            DependencyProperty.Register("CommandReconnectButtonClicked", typeof(ICommand), s_ThisType);
        public ICommand CommandReconnectButtonClicked
        {
            get { return (ICommand)GetValue(CommandReconnectButtonClickedProperty); }
            set { SetValue(CommandReconnectButtonClickedProperty, value); }
        }

        /// <summary>
        /// Reconnection is left entirely to the login service; the UI follows it through
        /// ConnectionStatusChanged.
        /// </summary>
        private void commandReconnectClickedExecuted(object i_Parameter)
        {
            BL.LoginSession.Instance.LoginService.ReconnectToIxneviaChat();
        }

        protected override void OnLoginButtonClicked(string i_AccountName, string i_Password)
        {
            // Each handled result switches back to the IM view and picks the message to show; a
            // failed login also clears LoggedInUser. Results not listed leave the view as it was.
            var loginResult = BL.LoginSession.Instance.LoginService.LoginWithResult(i_AccountName, i_Password);
            switch (loginResult)
            {
                case BL.Managers.eLoginResult.NoConnection:
                    IMViewState = IxneVia.BL.Interfaces.Enums.eViewStates.IMView;
                    IMLoginState = IxneVia.BL.Interfaces.Enums.eViewLoginState.NoIxneviaConnectionMessage;
                    break;
                case BL.Managers.eLoginResult.LoginFailed:
                    IMViewState = IxneVia.BL.Interfaces.Enums.eViewStates.IMView;
                    IMLoginState = IxneVia.BL.Interfaces.Enums.eViewLoginState.InvalidUsernameOrPasswordMessage;
                    LoggedInUser = null;
                    break;
                case BL.Managers.eLoginResult.ContactTimeout:
                    IMViewState = IxneVia.BL.Interfaces.Enums.eViewStates.IMView;
                    IMLoginState = IxneVia.BL.Interfaces.Enums.eViewLoginState.NoIxneviaConnectionMessage;
                    break;
                case BL.Managers.eLoginResult.LoggedIn:
                    IMViewState = IxneVia.BL.Interfaces.Enums.eViewStates.IMView;
                    IMLoginState = IxneVia.BL.Interfaces.Enums.eViewLoginState.UnexpectedIxneviaChatErrorMessage;
                    break;
            }
        }

        /// <summary>
        /// Only Connecting and Connected change the login state. Setting ReadyForNewInput still
        /// passes through the IMLoginState setter, which checks the login service's current status
        /// before storing it.
        /// </summary>
        private void LoginService_ConnectionStatusChanged(IxneVia.BL.Interfaces.Enums.eCSConnectionStatus send)
        {
            switch (send)
            {
                case IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.Connecting:
                    IMLoginState = IxneVia.BL.Interfaces.Enums.eViewLoginState.ConnectingToIxneviaChat;
                    break;
                case IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.Connected:
                    IMLoginState = IxneVia.BL.Interfaces.Enums.eViewLoginState.ReadyForNewInput;
                    break;
            }
        }      
    }
}
