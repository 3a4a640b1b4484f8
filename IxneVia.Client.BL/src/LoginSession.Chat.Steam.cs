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
            // It follows the Steam client's process through the process manager, which exists once
            // every manager has been created.
            LoginSessionInitialized += (sender, e) => SteamService.InitSteamService();
            // At the shutdown it leaves the process manager and the Steam network at once.
            IxneviaShuttingDown += (sender, e) => SteamService.ForceDisconnect_ForAppClose();
        }
    }
}
