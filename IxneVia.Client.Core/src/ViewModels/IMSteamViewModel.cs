namespace IxneVia.Client.Core.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    using IxneVia.BL.Interfaces.DataStructures;
    using IxneVia.BL.Interfaces.Enums;
    using IxneVia.BL.Interfaces.ObjectModel;
    using IxneVia.Client.BL;
    using IxneVia.Client.BL.BaseAdapters;
    using IxneVia.Client.BL.Framework.Settings;
    using IxneVia.Client.BL.SteamAdapters;

    using IxneVia.Client.Core.Commands;
    using IxneVia.Client.Core.Controls;
    using IxneVia.Client.Core.Locales;
    using IxneVia.Client.Core.Utils;
    using IxneVia.Client.Core.Windows;


    /// <summary>
    /// Steam IM Account Control View.
    /// </summary>
    public class IMSteamViewModel : BaseIMViewModel
    {
        /// <summary>
        /// The type property used in the dependency properties.
        /// </summary>
        private static Type s_thisType = typeof(IMSteamViewModel);

        /// <summary>
        /// The AuthorizationCodeText dependency property.
        /// </summary>
        public static readonly DependencyProperty AuthorizationCodeTextProperty = DependencyProperty.Register("AuthorizationCodeText", typeof(string), s_thisType);

        /// <summary>
        /// The CommandCancelButtonClicked dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandCancelButtonClickedProperty = DependencyProperty.Register("CommandCancelButtonClicked", typeof(ICommand), s_thisType);

        /// <summary>
        /// The CommandContinueButtonClicked dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandContinueButtonClickedProperty = DependencyProperty.Register("CommandContinueButtonClicked", typeof(ICommand), s_thisType);

        /// <summary>
        /// Gets the steam service.
        /// </summary>
        private SteamService service
        {
            get
            {
                return LoginSession.Instance.SteamService;
            }
        }

        /// <summary>
        /// Gets the buddies list as observable collection.
        /// </summary>
        protected override BOCDictionary<ICSAccount> modelBuddies
        {
            get
            {
                return service.SteamModel.Buddies;
            }
        }

        /// <summary>
        /// Gets the control style for which to use.
        /// </summary>
        protected override string IMViewStateControlStyleName
        {
            get
            {
                return "StyleIMControlIMViewStates_Steam";
            }
        }

        /// <summary>
        /// Gets the toggable icon control style.
        /// </summary>
        protected override string IMServiceToggableIconStyleName
        {
            get
            {
                return "StyleMultiIMToggableServiceIcon_Steam";
            }
        }

        /// <summary>
        /// Gets the ixnevia market package ID.
        /// </summary>
        public override string MarketPlacePackageID
        {
            get
            {
                return "Steam";
            }
        }

        /// <summary>
        /// Gets the IM service ID.
        /// </summary>
        public override eIMServiceID IMServiceID
        {
            get
            {
                return eIMServiceID.Steam;
            }
        }

        /// <summary>
        /// Gets the IsConnectedToService property from model.
        /// </summary>
        protected override bool IsConnectedToService
        {
            get
            {
                return service.SteamModel.IsConnected;
            }
        }

        /// <summary>
        /// Gets or sets the Authorization Code.
        /// </summary>
        public string AuthorizationCodeText
        {
            get
            {
                return (string)GetValue(AuthorizationCodeTextProperty);
            }

            set
            {
                SetValue(AuthorizationCodeTextProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the command to be excecutd when clicking on CANCEL.
        /// </summary>
        public ICommand CommandCancelButtonClicked
        {
            get
            {
                return (ICommand)GetValue(CommandCancelButtonClickedProperty);
            }

            set
            {
                SetValue(CommandCancelButtonClickedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the command to be excecutd when clicking on CONTINUE.
        /// </summary>
        public ICommand CommandContinueButtonClicked
        {
            get
            {
                return (ICommand)GetValue(CommandContinueButtonClickedProperty);
            }

            set
            {
                SetValue(CommandContinueButtonClickedProperty, value);
            }
        }

        /// <summary>
        /// Add additional information on what the buddy list should be sorted by.
        /// </summary>
        /// <param name="i_SortDescriptions">the list of sort descriptions.</param>
        protected override void addBuddiesSortDescriptions(SortDescriptionCollection i_SortDescriptions)
        {
            // Order: players in a game come first, then online before offline (false sorts before
            // true when ascending), then by display name.
            Buddies.SortDescriptions.Add(new SortDescription("IsInGame", ListSortDirection.Descending));
            Buddies.SortDescriptions.Add(new SortDescription("IsOffline", ListSortDirection.Ascending));
            Buddies.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IMSteamViewModel"/> class.
        /// </summary>
        public IMSteamViewModel()
        {
            // The designer gets an empty view model, so nothing below may touch LoginSession at
            // design time.
            if (UIHelper.IsInDesignTime)
            {
                return;
            }

            service.SteamModel.StateChanged += new EventHandler(Model_StateChanged);
            service.IsSteamRunningChanged += new EventHandler<EventArgs>(service_IsSteamRunningChanged);

            // Run the handler once now so the view shows the service's current state, not only
            // states reported after subscribing.
            Model_StateChanged(service, EventArgs.Empty);

            AccountServiceBase = LoginSession.Instance.SteamService;
            CommandCancelButtonClicked = new RelayCommand((param) => CommandCancelButtonExecuted());
            CommandContinueButtonClicked = new RelayCommand((param) => CommandContinueButtonExecuted(param));

            // These prefill the login fields from stored credentials so an auto-login user does
            // not retype them.
            UserName = service.TryGetAutoLoginUserNameFromStoredCredentials();
            Password = service.TryGetAutoLoginPasswordFromStoredCredentials();
        }

        /// <summary>
        /// Executed when the steam running state is changed. 
        /// </summary>
        /// <param name="sender">The calling service.</param>
        /// <param name="e">The event args.</param>
        private void service_IsSteamRunningChanged(object sender, EventArgs e)
        {
            // Once the Steam client starts running, any session this view holds is dropped, unless
            // a connection is still loading.
            if (service.IsSteamRunning && service.Model.ConnectionStatus != eCSConnectionStatus.Loading)
            {
                service.Disconnect();
            }

            // The running flag feeds into the final override in Model_StateChanged, so the view
            // state is recomputed here.
            Model_StateChanged(this, EventArgs.Empty);
        }

        #region Login Controls and Events
        #region Event Handlers
        /// <summary>
        /// Handler for the model changed event.
        /// </summary>
        /// <param name="sender">The calling object.</param>
        /// <param name="e">The event arguments.</param>
        private void Model_StateChanged(object sender, EventArgs e)
        {
            // Read both values up front; the switch maps the model state to the view, then the
            // running check below may override it.
            eSteamServiceState currentState = service.SteamModel.State;
            bool isSteamRunning = service.IsSteamRunning;

            switch (currentState)
            {
                case eSteamServiceState.Offline:
                // Every state before an actual login attempt shows the login form.
                case eSteamServiceState.WaitingForIMLogin:
                case eSteamServiceState.LoginStarted:
                    IMLoginState = eViewLoginState.FirstView;
                    IMViewState = eViewStates.AccountLogIn;
                    break;
                case eSteamServiceState.LoginInProgress:
                    // Only the login state changes here, so the current view (form or list) stays
                    // on screen during the attempt.
                    IMLoginState = eViewLoginState.InLoggingProcess;
                    break;
                case eSteamServiceState.LoggedIn:
                    IMLoginState = eViewLoginState.LoggedIn;
                    IMViewState = eViewStates.BuddyList;
                    LoggedInUser = service.Model.LoggedInUser;
                    // The filter timer is only started once a login succeeds.
                    m_FilterTimer.Start();
                    break;
                case eSteamServiceState.FaultyUserNameOrPassword:
                    IMLoginState = eViewLoginState.FaultyUserNameOrPassword;
                    break;
                case eSteamServiceState.InvalidSmsCode:
                    IMLoginState = eViewLoginState.InvalidCMSUserCode;
                    break;
                case eSteamServiceState.InvalidAuthorizationCode:
                    IMLoginState = eViewLoginState.InvalidSteamAuthorizationCode;
                    break;
                case eSteamServiceState.SteamIsRunning:
                    IMLoginState = eViewLoginState.SteamIsRunning;
                    break;
                case eSteamServiceState.ReconnectingFromInternetLoss:
                // Reconnecting and logging off both return to the login form and clear the shown
                // user.
                case eSteamServiceState.LoggingOff:
                    IMLoginState = eViewLoginState.FirstView;
                    IMViewState = eViewStates.AccountLogIn;
                    LoggedInUser = null;
                    break;
                case eSteamServiceState.ConnectionToNetworkLost:
                    // Unlike the states above, this keeps a distinct login state so the form can
                    // show the network loss.
                    IMLoginState = eViewLoginState.ConnectionToNetworkLost;
                    IMViewState = eViewStates.AccountLogIn;
                    LoggedInUser = null;
                    break;
            }

            // This runs after the switch, so a running Steam client always wins over whatever
            // login state the model reported. The view state set above is kept.
            if (isSteamRunning == true)
            {
                IMLoginState = eViewLoginState.SteamIsRunning;
            }
        }

        #endregion

        #region Login Events

        /// <summary>
        /// the callback for when login button is clicked.
        /// </summary>
        /// <param name="i_AccountName">the account name.</param>
        /// <param name="i_Password">the password.</param>
        protected override void OnLoginButtonClicked(string i_AccountName, string i_Password)
        {
            base.OnLoginButtonClicked(i_AccountName, i_Password);
            Login(i_AccountName, i_Password);
        }

        /// <summary>
        /// login the user to the steam com.
        /// </summary>
        /// <param name="i_AccountName">the account name.</param>
        /// <param name="i_Password">the password.</param>
        public void Login(string i_AccountName, string i_Password)
        {
            // Nothing happens, and the state is left alone, until the user has approved the
            // privacy terms for this service.
            if (LoginSession.Instance.AccountServiceManager.IsExternalServicePrivacyUserApproved(LoginSession.Instance.SteamService))
            {
                // An empty account name or password is ignored silently.
                if (!string.IsNullOrEmpty(i_AccountName)
                    && !string.IsNullOrEmpty(i_Password))
                {
                    string AuthorizationCode;
                    // After a rejected code the user must type one. An empty box keeps the
                    // invalid-code state and sends nothing.
                    if (this.IMLoginState == eViewLoginState.InvalidCMSUserCode ||
                        this.IMLoginState == eViewLoginState.InvalidSteamAuthorizationCode)
                    {
                        if (string.IsNullOrEmpty(this.AuthorizationCodeText))
                        {
                            this.IMLoginState = eViewLoginState.InvalidSteamAuthorizationCode;
                            return;
                        }
                        else
                        {
                            AuthorizationCode = this.AuthorizationCodeText;
                        }
                    }
                    else
                    {
                        // On a first attempt the code comes from the stored setting instead of the
                        // text box.
                        AuthorizationCode = SettingsBL.StaticAccounts.SteamService_AuthrizationCode.Value;
                    }

                    // Show progress before the call; the model's later StateChanged events then
                    // set the outcome.
                    this.IMLoginState = eViewLoginState.InLoggingProcess;
                    LoginSession.Instance.SteamService.AuthorizeSteamAccount(
                        i_AccountName,
                        i_Password,
                        AuthorizationCode);
                }
            }
        }

        #endregion

        #region Buttons
        /// <summary>
        /// Executed when the cancel button is clicked.
        /// </summary>
        private void CommandCancelButtonExecuted()
        {
            service.Disconnect();
        }

        /// <summary>
        /// Executed when the continue button is clicked.
        /// </summary>
        /// <param name="i_Paramaters">the parameters.</param>
        private void CommandContinueButtonExecuted(object i_Paramaters)
        {
            // Drop any pending session first so the login below starts fresh. The parameter must
            // be an object[] holding the account name at index 0 and a PasswordBox at index 1.
            service.Disconnect();
            object[] paramArray = i_Paramaters as object[];
            string accountName = paramArray[0] as string;
            string password = (paramArray[1] as System.Windows.Controls.PasswordBox).Password;

            Login(accountName, password);
        }
        #endregion
        #endregion

        /// <summary>
        /// Does disconnect from the service.
        /// </summary>
        protected override void doDisconnect()
        {
            if (service != null)
            {
                // Only the StateChanged handler is detached here.
                service.SteamModel.StateChanged -= new EventHandler(Model_StateChanged);
            }
        }

        /// <summary>
        /// Does connect to a service.
        /// </summary>
        protected override void doConnectToService()
        {
            //// service not implementing connect method.
        }
    }
}
