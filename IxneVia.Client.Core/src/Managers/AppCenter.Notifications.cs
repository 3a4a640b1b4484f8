using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// The notifications part of the application center.
    /// </summary>
    public partial class AppCenter
    {
        public INotificationsManager NotificationsManager { get; private set; }

        partial void createNotificationsManager()
        {
            NotificationsManager = new NotificationsManager(new WindowNotification());
        }
    }
}
