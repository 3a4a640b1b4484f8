/*
 * MMORPG login box view model. The constructor subscribes to the session MMORPG service's
 * ConnectionStateChanged event and maps each connection state to a view login state, which the
 * base class re-raises as LoginStateChanged. A login click runs the base privacy-agreement check.
 * If it passes, an asynchronous account authorization starts, and its result comes back through
 * that event.
 */
using IxneVia.Client.BL.MMORPGAdapters;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL;
using IxneVia.Client.BL.BaseAdapters;

namespace IxneVia.Client.Core.ViewModels
{
    public class LoginProcessMMORPGViewModel : BaseLoginProcessViewModel
    {
        public LoginProcessMMORPGViewModel()
        {
            mmoRPGService.ConnectionStateChanged += new System.EventHandler(MMORPGService_ConnectionStateChanged);
        }

        #region Event Handlers

        private void MMORPGService_ConnectionStateChanged(object sender, System.EventArgs e)
        {
            // Connection states not listed here leave LoginState unchanged.
            switch (mmoRPGService.MMORPGConnectionState)
            {
                case eMMORPGConnectionState.AuthorizingAccount:
                    LoginState = eViewLoginState.Authorizing;
                    break;
                case eMMORPGConnectionState.AccountAuthorized:
                    LoginState = eViewLoginState.AccountAuthorized;
                    break;
                case eMMORPGConnectionState.InvalidUserNameOrPassword:
                    // A credentials failure reported after the account is already authorized is
                    // ignored. Before that point, a missing internet connection is shown as
                    // ConnectionError instead of as bad credentials.
                    if (LoginState != eViewLoginState.AccountAuthorized)
                    {
                        if (!LoginSession.Instance.InternetConnectionManager.IsConnectedToTheInternet)
                        {
                            LoginState = eViewLoginState.ConnectionError;
                        }
                        else
                        {
                            LoginState = eViewLoginState.InvalidUserNameOrPassword;
                        }
                    }
                    break;
            }
        }

        protected override bool OnLoginButtonClicked(string i_AccountName, string i_Password)
        {
            if (base.OnLoginButtonClicked(i_AccountName, i_Password))
            {
                LoginSession.Instance.MMORPGService.AuthorizeMMORPGAccountAsync(
                    i_AccountName,
                    i_Password);
            }

            // Returns true even when the privacy check stopped the authorization.
            return true;
        }
        #endregion

        // ## Private Properties ##
        protected override AccountServiceBase AccountService
        {
            get { return LoginSession.Instance.MMORPGService; }
        }
        /// <summary>
        /// Casts AccountService back to MMORPGService to reach its connection state and event.
        /// </summary>
        private MMORPGService mmoRPGService
        {
            get { return AccountService as MMORPGService; }
        }

        public override string LoginControlStyleKey
        {
            get { return "StyleWindowLoginBox_MMORPG"; }
        }
    }
}
