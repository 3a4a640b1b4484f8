using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Notifications;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// Keeps the open notifications: a posted one is formatted, listed in the notification window
    /// and stays open until its timeout passes, it is cancelled or one of its buttons is used;
    /// the notification window is hidden when none is left.
    /// </summary>
    public class NotificationsManager : INotificationsManager
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        private readonly object m_Sync = new object();
        private readonly List<Notification> m_OpenNotifications = new List<Notification>();
        private readonly Dictionary<Notification, Timer> m_Timers = new Dictionary<Notification, Timer>();

        private readonly WindowNotificationViewModel m_ViewModel;

        public NotificationsManager(WindowNotification i_NotificationWindow = null)
        {
            NotificationWindow = i_NotificationWindow;
            if (NotificationWindow != null)
            {
                m_ViewModel = new WindowNotificationViewModel { NotificationViewModels = new ObservableCollection<NotificationViewModel>() };
                NotificationWindow.SetModel(m_ViewModel);
            }
        }

        public WindowNotification NotificationWindow { get; private set; }

        public event EventHandler<GameInfoEventArgs> InGameNotification;

        public bool IsNotificationTypeDisplayed(Type notifType)
        {
            lock (m_Sync)
            {
                return m_OpenNotifications.Any(x => x.GetType() == notifType);
            }
        }

        public void CancelNotifications<T>(Predicate<T> i_Predicate = null) where T : Notification
        {
            List<Notification> cancelled;
            lock (m_Sync)
            {
                cancelled = m_OpenNotifications.OfType<T>().Where(x => i_Predicate == null || i_Predicate(x)).Cast<Notification>().ToList();
            }
            cancelled.ForEach(Close);
        }

        public bool PostNotification(Notification i_Notification)
        {
            if (i_Notification == null)
                return false;

            try
            {
                i_Notification.FormatMessage();
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("failed to format notification " + i_Notification.GetType().Name, ex);
                return false;
            }

            lock (m_Sync)
            {
                m_OpenNotifications.Add(i_Notification);
                if (i_Notification.Timeout.HasValue)
                {
                    m_Timers[i_Notification] = new Timer(_ => Close(i_Notification), null, i_Notification.Timeout.Value, System.Threading.Timeout.InfiniteTimeSpan);
                }

                // Queued under the lock, so a Close (its timer, a cancel) queues its removal after this.
                NotificationWindow?.Dispatcher.BeginInvoke(new Action(() =>
                {
                    m_ViewModel.NotificationViewModels.Add(new NotificationViewModel(i_Notification, Close));
                    NotificationWindow.Show();
                }));
            }

            s_Logger.LogInfo("notification posted: " + i_Notification);
            return true;
        }

        public void FireInGameNotification(GameInfoEventArgs i_GameInfoEventArgs)
        {
            InGameNotification?.Invoke(this, i_GameInfoEventArgs);
        }

        public bool IsAnyNotificationOpen()
        {
            lock (m_Sync)
            {
                return m_OpenNotifications.Count > 0;
            }
        }

        private void Close(Notification i_Notification)
        {
            lock (m_Sync)
            {
                if (!m_OpenNotifications.Remove(i_Notification))
                    return;

                if (m_Timers.TryGetValue(i_Notification, out var timer))
                {
                    timer.Dispose();
                    m_Timers.Remove(i_Notification);
                }
            }

            NotificationWindow?.Dispatcher.BeginInvoke(new Action(() =>
            {
                NotificationViewModel shown = m_ViewModel.NotificationViewModels.FirstOrDefault(x => x.Notification == i_Notification);
                m_ViewModel.NotificationViewModels.Remove(shown);
                // On the window's thread (a timeout closes from a timer thread), after the posts queued before.
                if (m_ViewModel.NotificationViewModels.Count == 0)
                    NotificationWindow.HideWindow();
            }));
        }
    }
}
