using IxneVia.Client.BL.Managers;

namespace IxneVia.Client.BL
{
    /// <summary>The client's self-update through the updater service.</summary>
    public partial class LoginSession
    {
        public UpdatesServiceManager UpdatesServiceManager { get; private set; }

        /// <summary>The updates manager queues its work on the context of the thread that creates it: the session's.</summary>
        partial void CreateUpdatesManager()
        {
            UpdatesServiceManager = UpdatesServiceManager.Instance;
        }
    }
}
