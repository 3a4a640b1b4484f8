using Ixnevia.Video;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.Managers.Core;

namespace IxneVia.Client.BL
{
    /// <summary>
    /// The session's account services and window requests. The account services take the core
    /// services of the session (SessionCoreServices, LoginSession.CoreServices.cs).
    /// </summary>
    public partial class LoginSession
    {
        public WindowsManagerBL WindowsManagerBL { get; private set; }

        partial void CreateAccountServices()
        {
            WindowsManagerBL = new WindowsManagerBL();
            AccountServiceManager = new AccountServiceManager(SyncContext, IxneviaService, WindowsManagerBL, new SessionCoreServices(this), new VideoService());
        }
    }
}
