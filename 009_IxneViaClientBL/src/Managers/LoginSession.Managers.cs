using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL
{
    /// <summary>
    /// The managers that serve the whole session: the session's clock, buddies from other
    /// networks, the internet connection.
    /// </summary>
    public partial class LoginSession
    {
        public TimingManager TimingManager { get; private set; }

        public BuddiesManager BuddiesManager { get; private set; }

        public InternetConnectionManager InternetConnectionManager { get; private set; }

        partial void CreateSessionManagers()
        {
            TimingManager = new TimingManager();
            BuddiesManager = new BuddiesManager();
            InternetConnectionManager = new InternetConnectionManager(SyncContext);
        }

        partial void ShutdownSessionManagers()
        {
            InternetConnectionManager.Dispose();
        }
    }
}
