using Ixnevia.Video;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.Managers.Core;

namespace IxneVia.Client.BL
{
    /// <summary>
    /// The session's account services. They take the window requests (WindowsManagerBL,
    /// LoginSession.Managers.cs) and the core services of the session (SessionCoreServices,
    /// LoginSession.CoreServices.cs).
    /// </summary>
    public partial class LoginSession
    {
        partial void CreateAccountServices()
        {
            AccountServiceManager = new AccountServiceManager(SyncContext, IxneviaService, WindowsManagerBL, new SessionCoreServices(this), new VideoService());
        }
    }
}
