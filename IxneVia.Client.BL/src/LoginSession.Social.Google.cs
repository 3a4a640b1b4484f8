using IxneVia.Client.BL.GoogleAdapters;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        public GoogleService GoogleService { get; private set; }

        partial void createGoogleService()
        {
            GoogleService = new GoogleService(m_SocialSyncContext);
        }
    }
}
