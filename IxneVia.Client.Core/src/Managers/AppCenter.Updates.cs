using IxneVia.Client.BL;
using IxneVia.Client.Core.Notifications;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// The client's self-update at start: a finished update is announced, then the updater is asked
    /// for a newer version.
    /// </summary>
    public partial class AppCenter
    {
        partial void startClientUpdates()
        {
            var updates = LoginSession.Instance.UpdatesServiceManager;
            updates.IxneviaUpdateCompleted += (sender, e) => NotificationsManager.PostNotification(new IxneviaUpdateCompletedNotification());
            updates.CompleteUpdateProcessIfNeeded();
            updates.Init();
        }
    }
}
