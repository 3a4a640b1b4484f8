using IxneVia.Client.BL.Skins;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        public IxneviaSkinManager IxneviaSkinsManager { get; private set; }

        partial void createSkinManagers()
        {
            IxneviaSkinsManager = new IxneviaSkinManager(m_SocialSyncContext, ExtensionDataManager);
        }
    }
}
