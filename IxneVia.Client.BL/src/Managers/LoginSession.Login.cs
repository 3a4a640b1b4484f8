using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.Managers.Login;

namespace IxneVia.Client.BL
{
    /// <summary>
    /// The session's login services: the client's login service and the older login contract on
    /// it.
    /// </summary>
    public partial class LoginSession
    {
        public Managers.Login.LoginService NewLoginService { get; private set; }

        public ILoginService LoginService { get; private set; }

        partial void CreateLoginServices()
        {
            NewLoginService = new Managers.Login.LoginService(SyncContext);
            LoginService = new IxneviaChatLoginService(NewLoginService);
        }
    }
}
