using IxneVia.Client.BL.Managers;

namespace IxneVia.Client.BL
{
    /// <summary>
    /// The session's account services; CreateAccountServices (Managers/LoginSession.Accounts.cs)
    /// creates them with the window requests.
    /// </summary>
    public partial class LoginSession
    {
        public AccountServiceManager AccountServiceManager { get; private set; }
    }
}
