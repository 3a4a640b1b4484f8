using System;
using Ixnevia.Extensions;
using Ixnevia.Notifications;
using Ixnevia.Video;
using IxneVia.BL.Interfaces.Services;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.Managers.Core;

namespace IxneVia.Client.BL
{
    /// <summary>
    /// The session's account services and window requests, and the core services that the
    /// account services take from the session (ICoreServicesProvider). The services that live in
    /// the client core (the apps, the window occlusion tracking) are handed in by the client
    /// with SetCoreServices.
    /// </summary>
    public partial class LoginSession : ICoreServicesProvider
    {
        /// <summary>The application id the client's own toasts carry.</summary>
        private const string k_ClientToastAppId = "Ixnevia.Client";

        public WindowsManagerBL WindowsManagerBL { get; private set; }

        public AccountServiceManager AccountServiceManager { get; private set; }

        public ISocialNotificationPoster SocialNotificationPoster { get; private set; }

        public IExtensionsService ExtensionsService { get; private set; }

        public IWindowOcclusionTrackerService OcclusionTrackerService { get; private set; }

        IWindowOcclusionTrackerService ICoreServicesProvider.WindowOcclusionService => OcclusionTrackerService;

        /// <summary>The client's settings service (its generic settings).</summary>
        IxneVia.BL.Interfaces.Services.ISettingsService ICoreServicesProvider.SettingsService => SettingsManager;

        /// <summary>Raised once the client has handed in its core services.</summary>
        public event Action OnServicesReady;

        /// <summary>
        /// Takes the services of the client core: the apps service and the tracking of which
        /// windows are covered.
        /// </summary>
        public void SetCoreServices(IExtensionsService i_ExtensionsService, IWindowOcclusionTrackerService i_OcclusionTrackerService)
        {
            ExtensionsService = i_ExtensionsService;
            OcclusionTrackerService = i_OcclusionTrackerService;
            OnServicesReady?.Invoke();
        }

        partial void CreateAccountServices()
        {
            WindowsManagerBL = new WindowsManagerBL();
            SocialNotificationPoster = new SocialNotificationPoster(k_ClientToastAppId);
            AccountServiceManager = new AccountServiceManager(SyncContext, IxneviaService, WindowsManagerBL, this, new VideoService());
        }
    }
}
