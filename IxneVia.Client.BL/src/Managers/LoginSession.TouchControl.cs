using IxneVia.Client.BL.Managers;

namespace IxneVia.Client.BL
{
    /// <summary>The touch controls of the games that have a touch-control app, with their trial.</summary>
    public partial class LoginSession
    {
        public TCManager TCManager { get; private set; }

        /// <summary>
        /// Follows the overlay, the games, the chat service and the app redemption it listens to.
        /// Its handlers work on the WPF application's dispatcher and its skins are WPF images, so
        /// it runs in the client's WPF application; a machine without WPF starts without it.
        /// </summary>
        partial void CreateTCManager()
        {
            createOrLog(() =>
            {
                if (System.Windows.Application.Current == null)
                {
                    return;
                }
                TCManager = new TCManager(SyncContext);
                TCManager.Initialize();
            }, "Touch controls could not be started");
        }
    }
}
