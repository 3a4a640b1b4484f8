// Stand-in for the Windows notification host (Windows.UI.Notifications). There is no action centre
// on this machine: a notifier keeps what it shows in the notification history, per notifier id, and
// no user ever activates, dismisses or fails a toast here.
using System;
using System.Collections.Generic;
using Windows.Data.Xml.Dom;
using Windows.Foundation;

namespace Windows.UI.Notifications
{
    public sealed class ToastActivatedEventArgs
    {
        public string Arguments { get; set; }
    }

    public sealed class ToastDismissedEventArgs
    {
    }

    public sealed class ToastFailedEventArgs
    {
        public Exception ErrorCode { get; set; }
    }

    public sealed class ToastNotification
    {
        public ToastNotification(XmlDocument content)
        {
            Content = content ?? throw new ArgumentNullException(nameof(content));
        }

        public XmlDocument Content { get; }

        public string Group { get; set; }

        public string Tag { get; set; }

        public event TypedEventHandler<ToastNotification, object> Activated;

        public event TypedEventHandler<ToastNotification, ToastFailedEventArgs> Failed;

        public event TypedEventHandler<ToastNotification, ToastDismissedEventArgs> Dismissed;
    }

    public sealed class ToastNotifier
    {
        internal ToastNotifier(string applicationId)
        {
            ApplicationId = applicationId;
        }

        internal string ApplicationId { get; }

        public void Show(ToastNotification notification)
        {
            if (notification == null)
            {
                throw new ArgumentNullException(nameof(notification));
            }
            ToastNotificationManager.History.Add(ApplicationId, notification);
        }
    }

    public sealed class ToastNotificationHistory
    {
        private readonly Dictionary<string, List<ToastNotification>> m_Shown = new Dictionary<string, List<ToastNotification>>();

        internal void Add(string applicationId, ToastNotification notification)
        {
            lock (m_Shown)
            {
                if (!m_Shown.TryGetValue(applicationId, out var list))
                {
                    m_Shown[applicationId] = list = new List<ToastNotification>();
                }
                list.Add(notification);
            }
        }

        public IReadOnlyList<ToastNotification> GetHistory(string applicationId)
        {
            lock (m_Shown)
            {
                return m_Shown.TryGetValue(applicationId, out var list) ? list.ToArray() : new ToastNotification[0];
            }
        }
    }

    public static class ToastNotificationManager
    {
        public static ToastNotificationHistory History { get; } = new ToastNotificationHistory();

        public static ToastNotifier CreateToastNotifier(string applicationId)
        {
            return new ToastNotifier(applicationId);
        }
    }
}
