using IxneVia.Client.BL.SteamAdapters;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        /// <summary>Steam friends and chat.</summary>
        public SteamService SteamService { get; private set; }

        partial void createSteamService()
        {
            SteamService = new SteamService(SyncContext);
            registerChatService(SteamService);
        }
    }
}
