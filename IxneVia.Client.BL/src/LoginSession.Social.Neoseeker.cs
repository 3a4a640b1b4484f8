using IxneVia.Client.BL.NeoseekerAdapters;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        public NeoseekerService NeoseekerService { get; private set; }

        partial void createNeoseekerService()
        {
            NeoseekerService = new NeoseekerService(m_SocialSyncContext);
        }
    }
}
