using IxneVia.Client.BL.Managers;

namespace IxneVia.Client.BL
{
    /// <summary>The session's app redemption and the list of installed apps the store shows.</summary>
    public partial class LoginSession
    {
        public AppsManager AppsManager { get; private set; }

        partial void CreateAppsManager()
        {
            AppsManager = new AppsManager(SyncContext);
        }
    }
}
