/*
 * Contract for posting, cancelling and querying notifications shown in a notification window, plus
 * an event for in-game notifications.
 */
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.Core.Notifications;
using IxneVia.Client.Core.Windows;
using System;

namespace IxneVia.Client.Core.Managers
{
    public interface INotificationsManager
    {
        WindowNotification NotificationWindow { get; }
        event EventHandler<GameInfoEventArgs> InGameNotification;
        bool IsNotificationTypeDisplayed(Type notifType);
        /// <summary>
        /// The predicate is optional and defaults to null, and T must derive from Notification.
        /// </summary>
        void CancelNotifications<T>(
            Predicate<T> i_Predicate = null)
            where T : Notification;
        bool PostNotification(Notification i_Notification);
        void FireInGameNotification(GameInfoEventArgs i_GameInfoEventArgs);
        bool IsAnyNotificationOpen();
    }
}
