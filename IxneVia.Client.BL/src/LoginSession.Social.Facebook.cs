using IxneVia.Client.BL.FacebookAdapters;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        public FacebookService FacebookService { get; private set; }

        /// <summary>
        /// The feed holds WPF images: a machine without WPF has no Facebook service, as one without
        /// the audio libraries has no audio manager, rather than failing the whole start-up.
        /// </summary>
        partial void createFacebookService()
        {
            createOrLog(() => FacebookService = new FacebookService(m_SocialSyncContext), "The Facebook service could not be created");
        }
    }
}
