using IxneVia.Client.BL.MMORPGAdapters;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        public MMORPGService MMORPGService { get; private set; }

        partial void createMMORPGService()
        {
            MMORPGService = new MMORPGService(m_SocialSyncContext);
        }
    }
}
