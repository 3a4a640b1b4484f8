using System;
using Ixnevia.Campaigns;
using Ixnevia.Extensions;
using Ixnevia.Notifications;
using IxneVia.BL.Interfaces.Services;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.Managers.Core;

namespace IxneVia.Client.BL
{
    /// <summary>
    /// The core services: the session's own (the social toasts), and those that live in the client
    /// core (the apps, the window occlusion tracking), which the client hands in with
    /// SetCoreServices, and what rests on them (the cross-app campaigns, the apps' tray icons, the
    /// store app, which it launches).
    /// </summary>
    public partial class LoginSession
    {
        /// <summary>The application id the client's own toasts carry.</summary>
        private const string k_ClientToastAppId = "Ixnevia.Client";

        public ISocialNotificationPoster SocialNotificationPoster { get; private set; }

        public IExtensionsService ExtensionsService { get; private set; }

        public IWindowOcclusionTrackerService OcclusionTrackerService { get; private set; }

        /// <summary>The apps' cross-app campaigns; there once the client has handed in the apps service.</summary>
        public CrossAppCampaignManager CrossAppCampaignManager { get; private set; }

        /// <summary>The apps' tray icons; there once the client has handed in the apps service, whose closed apps lose theirs.</summary>
        public ExtensionsTrayManager ExtensionsTrayManager { get; private set; }

        /// <summary>Raised once the client has handed in its core services.</summary>
        public event Action OnServicesReady;

        /// <summary>
        /// Takes the services of the client core: the apps service and the tracking of which
        /// windows are covered; the cross-app campaigns start on the apps service, and the store
        /// adapter opens the store app through it.
        /// </summary>
        public void SetCoreServices(IExtensionsService i_ExtensionsService, IWindowOcclusionTrackerService i_OcclusionTrackerService)
        {
            ExtensionsService = i_ExtensionsService;
            OcclusionTrackerService = i_OcclusionTrackerService;
            CrossAppCampaignManager = new CrossAppCampaignManager(i_ExtensionsService, SettingsManager.GenericSettings);
            ExtensionsTrayManager = new ExtensionsTrayManager(i_ExtensionsService);
            IxneviaStoreAdapter.initExtensionsService(i_ExtensionsService);
            OnServicesReady?.Invoke();
        }

        private void CreateCoreServices()
        {
            SocialNotificationPoster = new SocialNotificationPoster(k_ClientToastAppId);
        }
    }
}

namespace IxneVia.Client.BL.Managers.Core
{
    /// <summary>
    /// The core services as the account services take them. It sits in this namespace so that
    /// its settings service is of the type the contract names.
    /// </summary>
    internal sealed class SessionCoreServices : ICoreServicesProvider
    {
        private readonly LoginSession m_Session;

        public SessionCoreServices(LoginSession i_Session)
        {
            m_Session = i_Session;
            m_Session.OnServicesReady += () => OnServicesReady?.Invoke();
        }

        public event Action OnServicesReady;

        public IExtensionsService ExtensionsService => m_Session.ExtensionsService;

        public ISocialNotificationPoster SocialNotificationPoster => m_Session.SocialNotificationPoster;

        /// <summary>The client's settings service, where it fulfils the contract.</summary>
        public ISettingsService SettingsService => m_Session.SettingsManager as ISettingsService;

        public IWindowOcclusionTrackerService WindowOcclusionService => m_Session.OcclusionTrackerService;
    }
}
