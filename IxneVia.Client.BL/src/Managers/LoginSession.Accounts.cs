using Ixnevia.Video;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.Managers.Core;
using IxneVia.Client.BL.Managers.Login;
using IxneVia.Client.BL.PurplizerAdapters;

namespace IxneVia.Client.BL
{
    /// <summary>
    /// The session's account services. They take the window requests (WindowsManagerBL,
    /// LoginSession.Managers.cs) and the core services of the session (SessionCoreServices,
    /// LoginSession.CoreServices.cs). The Facebook service (LoginSession.Social.Facebook.cs) is
    /// one of them.
    /// </summary>
    public partial class LoginSession
    {
        /// <summary>The privacy terms the user acknowledged, which signing in to an outside service rests on.</summary>
        public UserPolicyConsentManager UserConsentManager { get; private set; }

        /// <summary>
        /// The IM helper process that TeamSpeak (an account service) and the multi-network chat
        /// services talk through.
        /// </summary>
        public PurplizerIOService PurplizerService { get; private set; }

        partial void CreateAccountServices()
        {
            UserConsentManager = new UserPolicyConsentManager();
            PurplizerService = new PurplizerIOService(SyncContext);
            AccountServiceManager = new AccountServiceManager(SyncContext, IxneviaService, WindowsManagerBL, new SessionCoreServices(this), new VideoService());
            if (FacebookService != null)
            {
                AccountServiceManager.Services[FacebookService.ServiceName] = FacebookService;
            }

            // Once the user is signed in, the services set to sign in by themselves do so.
            NewLoginService.ConnectionStatusChanged += (status, previous) =>
            {
                if (status == eCSConnectionStatus.online && previous != eCSConnectionStatus.online)
                {
                    AccountServiceManager.AutoConnectToServices();
                }
            };
        }
    }
}
