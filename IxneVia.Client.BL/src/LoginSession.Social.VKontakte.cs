using IxneVia.Client.BL.vKontakteAdapters;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        public VKontakteService vKontakteService { get; private set; }

        partial void createVKontakteService()
        {
            vKontakteService = new VKontakteService(m_SocialSyncContext);
        }
    }
}
