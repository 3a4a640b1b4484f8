/*
 * Google login box view model. The constructor subscribes to the Google service model's
 * StateChanged event, and each state change is mapped to a view login state that the base class
 * re-raises as LoginStateChanged. A login click first runs the base privacy-agreement check, and
 * only then asks the session's Google service to authorize with the typed account name and
 * password. The outcome arrives later through that state event. The class also exposes a fixed
 * YouTube hosting disclaimer for the view.
 */
using System.Windows;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.BL.GoogleAdapters;

namespace IxneVia.Client.Core.ViewModels
{
    public class LoginProcessGoogleViewModel : BaseLoginProcessViewModel
    {
        internal const string k_YoutubeVideoHostingDisclaimer = "Your YouTube account will be used to host the videos you share on Facebook, Twitter and all other social networks.";

        public LoginProcessGoogleViewModel()
        {
            googleService.GoogleModel.StateChanged += new System.EventHandler(GoogleModel_StateChanged);
            YoutubeSecondaryMessage = k_YoutubeVideoHostingDisclaimer;
        }

        #region Event Handlers
        /// <summary>
        /// Connecting and Authorizing both show as Authorizing, and both failure states go through
        /// handleLoginFailure. Any state not listed leaves LoginState as it was.
        /// </summary>
        private void GoogleModel_StateChanged(object sender, System.EventArgs e)
        {
            switch (googleService.GoogleModel.State)
            {
                case eGoogleServiceState.Connecting:
                case eGoogleServiceState.Authorizing:
                    LoginState = eViewLoginState.Authorizing;
                    break;
                case eGoogleServiceState.AccountAuthorized:
                    LoginState = eViewLoginState.AccountAuthorized;
                    break;
                case eGoogleServiceState.ConnectionFailed:
                    handleLoginFailure();
                    break;
                case eGoogleServiceState.InvalidUserNameOrPassword:
                    handleLoginFailure();
                    break;
                case eGoogleServiceState.NotBeenTried:
                case eGoogleServiceState.PartialPrivacyPolicyApproval:
                case eGoogleServiceState.NotAuthorized:
                    LoginState = eViewLoginState.UserNotAuthorized;
                    break;
            }
        }


        public string YoutubeSecondaryMessage
        {
            get { return (string)GetValue(YoutubeSecondaryMessageProperty); }
            set { SetValue(YoutubeSecondaryMessageProperty, value); }
        }
        public static readonly DependencyProperty YoutubeSecondaryMessageProperty =
            DependencyProperty.Register("YoutubeSecondaryMessage", typeof(string), typeof(LoginProcessGoogleViewModel));

        /// <summary>
        /// A missing internet connection takes priority over the failure the service reports.
        /// Otherwise the current model state decides: ConnectionFailed with a working connection
        /// becomes ServiceDown, and InvalidUserNameOrPassword maps to InvalidUserNameOrPassword.
        /// </summary>
        private void handleLoginFailure()
        {
            if (!LoginSession.Instance.InternetConnectionManager.IsConnectedToTheInternet)
            {
                LoginState = eViewLoginState.ConnectionError;
            }
            else if (LoginSession.Instance.GoogleService.GoogleModel.State == eGoogleServiceState.InvalidUserNameOrPassword)
            {
                LoginState = eViewLoginState.InvalidUserNameOrPassword;
            }
            else
            {
                LoginState = eViewLoginState.ServiceDown;
            }
        }
        #endregion

        /// <summary>
        /// Returns true whether or not the privacy check let the authorization start.
        /// </summary>
        protected override bool OnLoginButtonClicked(string i_AccountName, string i_Password)
        {
            if (base.OnLoginButtonClicked(i_AccountName, i_Password))
            {
                LoginSession.Instance.GoogleService.AuthorizeClientLogin(i_AccountName, i_Password);
            }

            return true;
        }

        // ## Private Properties ##
        protected override AccountServiceBase AccountService
        {
            get { return LoginSession.Instance.GoogleService; }
        }
        /// <summary>
        /// Casts AccountService back to GoogleService to reach its GoogleModel and state.
        /// </summary>
        private GoogleService googleService
        {
            get { return AccountService as GoogleService; }
        }

        public override string LoginControlStyleKey
        {
            get { return "StyleWindowLoginBox_Google"; }
        }
    }
}
