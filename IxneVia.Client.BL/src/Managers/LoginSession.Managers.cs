using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL
{
    /// <summary>
    /// The managers that serve the whole session: the session's clock, buddies from other
    /// networks, the internet connection, the uploads to the social networks, the window
    /// requests, the game session's activity, the user's activity.
    /// </summary>
    public partial class LoginSession
    {
        public WindowsManagerBL WindowsManagerBL { get; private set; }

        public InGameActivityManager InGameActivityManager { get; private set; }

        public TimingManager TimingManager { get; private set; }

        public BuddiesManager BuddiesManager { get; private set; }

        public InternetConnectionManager InternetConnectionManager { get; private set; }

        public UploadManager UploadManager { get; private set; }

        public MediaManager MediaManager { get; private set; }

        public ODKv2Manager ODKv2Manager { get; private set; }

        /// <summary>The user's activity: the daily connected-user report, app time and the activity state.</summary>
        public ActiveUserManager ActiveUserManager { get; private set; }

        /// <summary>The UI culture, from the settings, in the partner's languages (WPF: none without it).</summary>
        public CultureManager CultureManager { get; private set; }

        partial void CreateSessionManagers()
        {
            TimingManager = new TimingManager();
            BuddiesManager = new BuddiesManager();
            InternetConnectionManager = new InternetConnectionManager(SyncContext);
            UploadManager = new UploadManager();
            MediaManager = new MediaManager();
            ODKv2Manager = new ODKv2Manager();
            WindowsManagerBL = new WindowsManagerBL();
            InGameActivityManager = new InGameActivityManager(GamesManager);
            ActiveUserManager = new ActiveUserManager();
            createOrLog(() => CultureManager = new CultureManager(SettingsManager.IxneviaConfiguration.LocalizedTo), "The UI culture could not be set");
        }

        partial void ShutdownSessionManagers()
        {
            InternetConnectionManager.Dispose();
        }
    }
}
