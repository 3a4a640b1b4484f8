using IxneVia.Client.BL.Managers;

namespace IxneVia.Client.BL
{
    /// <summary>The managers that serve the whole session: buddies from other networks, the internet connection.</summary>
    public partial class LoginSession
    {
        public BuddiesManager BuddiesManager { get; private set; }

        public InternetConnectionManager InternetConnectionManager { get; private set; }

        partial void CreateSessionManagers()
        {
            BuddiesManager = new BuddiesManager();
            InternetConnectionManager = new InternetConnectionManager(SyncContext);
        }

        partial void ShutdownSessionManagers()
        {
            InternetConnectionManager.Dispose();
        }
    }
}
