using IxneVia.Client.Core.Notifications;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// One open notification as the notification window and the dock show it.
    /// </summary>
    public class NotificationViewModel
    {
        public NotificationViewModel(Notification i_Notification)
        {
            Notification = i_Notification;
        }

        public Notification Notification { get; private set; }
    }
}
