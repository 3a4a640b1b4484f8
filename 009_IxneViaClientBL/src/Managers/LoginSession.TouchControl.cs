using IxneVia.Client.BL.Managers;

namespace IxneVia.Client.BL
{
    /// <summary>The touch controls of the games that have a touch-control app, with their trial.</summary>
    public partial class LoginSession
    {
        public TCManager TCManager { get; private set; }

        /// <summary>
        /// Follows the overlay, the games, the chat service and the app redemption it listens to; a
        /// machine without WPF (which its skins' images need) starts without it.
        /// </summary>
        partial void CreateTCManager()
        {
            createOrLog(() =>
            {
                TCManager = new TCManager(SyncContext);
                TCManager.Initialize();
            }, "Touch controls could not be started");
        }
    }
}
