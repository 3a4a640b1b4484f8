using System;
using System.Windows.Input;
using IxneVia.Client.Core.Commands;
using IxneVia.Client.Core.Notifications;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// One open notification as the notification window and the dock show it: its two buttons run
    /// the notification's actions, and then it is closed (i_Close).
    /// </summary>
    public class NotificationViewModel
    {
        public NotificationViewModel(Notification i_Notification, Action<Notification> i_Close = null)
        {
            Notification = i_Notification;
            LeftButtonCommand = new RelayCommand(() => { i_Notification.DoLeftButtonAction(); i_Close?.Invoke(i_Notification); });
            RightButtonCommand = new RelayCommand(() => { i_Notification.DoRightButtonAction(); i_Close?.Invoke(i_Notification); });
        }

        public Notification Notification { get; private set; }

        public ICommand LeftButtonCommand { get; private set; }

        public ICommand RightButtonCommand { get; private set; }
    }
}
