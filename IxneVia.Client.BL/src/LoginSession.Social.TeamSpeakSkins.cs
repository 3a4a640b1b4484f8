using System;
using IxneVia.Client.BL.Skins;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        private Lazy<TeamSpeakSkinManager> m_TeamSpeakSkinManager;

        /// <summary>
        /// Made on first use: it reads its skin description from XAML, which only the TeamSpeak
        /// skin app of the client's UI asks for.
        /// </summary>
        public TeamSpeakSkinManager TeamSpeakSkinManager => m_TeamSpeakSkinManager?.Value;

        partial void createTeamSpeakSkinManager()
        {
            m_TeamSpeakSkinManager = new Lazy<TeamSpeakSkinManager>(() => new TeamSpeakSkinManager(m_SocialSyncContext));
        }
    }
}
