using System.Threading;
using IxneVia.BL.Interfaces.Synchronization;

namespace IxneVia.Client.BL
{
    /// <summary>
    /// The social-network and framework services of the session. Each group is created in its own
    /// file (LoginSession.Social.*.cs): the product's web service, its tracking and the store app,
    /// the local settings database, the skins, the browser places, and the older social networks.
    /// </summary>
    public partial class LoginSession
    {
        /// <summary>The context these services run their synchronous actions on (the UI thread's).</summary>
        private ISynchronizationContext m_SocialSyncContext;

        partial void CreateSocialAndFrameworkServices()
        {
            m_SocialSyncContext = new SyncContextWrapper(SynchronizationContext.Current ?? new SynchronizationContext());

            // The web service first: the others report to it.
            createIxneviaServices();
            createTracking();
            createStoreAdapter();
            createLocalSettingsDatabase();
            createSkinManagers();
            createTeamSpeakSkinManager();
            createBrowserPlaces();
            createFacebookService();
            createGoogleService();
            createVKontakteService();
            createMMORPGService();
            createNeoseekerService();
        }

        partial void createIxneviaServices();
        partial void createTracking();
        partial void createStoreAdapter();
        partial void createLocalSettingsDatabase();
        partial void createSkinManagers();
        partial void createTeamSpeakSkinManager();
        partial void createBrowserPlaces();
        partial void createFacebookService();
        partial void createGoogleService();
        partial void createVKontakteService();
        partial void createMMORPGService();
        partial void createNeoseekerService();
    }
}
