using System;
using IxneVia.Client.BL.Skins;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        private Lazy<IxneviaSkinManager> m_IxneviaSkinsManager;

        /// <summary>
        /// Made on first use, as the TeamSpeak skins are: it reads its skin description from XAML,
        /// which only the client's UI asks for.
        /// </summary>
        public IxneviaSkinManager IxneviaSkinsManager => m_IxneviaSkinsManager?.Value;

        partial void createSkinManagers()
        {
            m_IxneviaSkinsManager = new Lazy<IxneviaSkinManager>(() => new IxneviaSkinManager(m_SocialSyncContext, ExtensionDataManager));
        }
    }
}
