using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.Managers.Login.Ixnevia;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// The older login contract on the client's login service (Login.LoginService): a user name
    /// and password sign-in that waits for its result, the signed-in user's name and token, and
    /// the connection status, which the Ixnevia chat follows.
    /// </summary>
    public class IxneviaChatLoginService : ILoginService
    {
        private readonly Login.LoginService m_LoginService;

        public IxneviaChatLoginService(Login.LoginService i_LoginService)
        {
            m_LoginService = i_LoginService;
            m_LoginService.ConnectionStatusChanged += (status, previousStatus) => ConnectionStatusChanged?.Invoke(status);
        }

        public event Action<eCSConnectionStatus> ConnectionStatusChanged;

        public eCSConnectionStatus ConnectionStatus => m_LoginService.ConnectionStatus;

        public string LoggedInUserToken => m_LoginService.EncodedToken;

        public string LoggedInUserName => m_LoginService.Username;

        /// <summary>The error of the last failed sign-in, empty after a successful one.</summary>
        public string ErrorMessage { get; private set; } = string.Empty;

        public bool Login(string i_Username, string i_Password)
        {
            return LoginWithResult(i_Username, i_Password) == eLoginResult.Success;
        }

        public eLoginResult LoginWithResult(string i_Username, string i_Password)
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                ErrorMessage = eLoginResult.NoInternet.ToString();
                return eLoginResult.NoInternet;
            }

            var done = new TaskCompletionSource<IxneviaLoginResult>();
            m_LoginService.PerformIxneviaLogin(i_Username, i_Password, null, result => done.TrySetResult(result));
            IxneviaLoginResult loginResult = done.Task.Result;

            eLoginResult res = ToLoginResult(loginResult);
            ErrorMessage = res == eLoginResult.Success ? string.Empty : (loginResult.ErrorCode?.ToString() ?? res.ToString());
            return res;
        }

        internal static eLoginResult ToLoginResult(IxneviaLoginResult i_Result)
        {
            if (i_Result.Success)
            {
                return eLoginResult.Success;
            }

            switch (i_Result.ErrorCode)
            {
                case eIxneviaLoginError.InvalidOrMissingParams:
                case eIxneviaLoginError.UserDoesNotExist:
                case eIxneviaLoginError.WrongPassword:
                case eIxneviaLoginError.InvalidToken:
                case eIxneviaLoginError.TokenNotFound:
                    return eLoginResult.WrongCredentials;
                case eIxneviaLoginError.AccountsServiceUnresponsive:
                    return eLoginResult.GeneralCommunicationError;
                case eIxneviaLoginError.AlreadyConnected:
                    return eLoginResult.LoggedIn;
                default:
                    return eLoginResult.GeneralError;
            }
        }

        public void Logout()
        {
            m_LoginService.Logout(true);
        }

        /// <summary>Signs in again with the stored token; the chat connects with the session.</summary>
        public void ReconnectToIxneviaChat()
        {
            m_LoginService.Login();
        }

        /// <summary>
        /// Takes over a session the store signed in with: its token becomes the client's.
        /// </summary>
        public void SetLoginDetails(string i_UsernameOrEmail, string i_Username, string i_Password, string i_Token)
        {
            m_LoginService.SetToken(i_Token, profile => { });
        }
    }
}
