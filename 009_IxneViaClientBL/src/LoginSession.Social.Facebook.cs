using IxneVia.Client.BL.FacebookAdapters;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        public FacebookService FacebookService { get; private set; }

        partial void createFacebookService()
        {
            FacebookService = new FacebookService(m_SocialSyncContext);
        }
    }
}
