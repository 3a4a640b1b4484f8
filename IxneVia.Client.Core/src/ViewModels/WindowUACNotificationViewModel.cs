/*
 * Backs the UAC notification window, which closes itself on a timer. Outside the designer the
 * constructor creates a stopped DispatcherTimer with a 6 second interval. Its tick stops the timer
 * and closes WindowUACNotification through WindowsManager. Callers start, stop or restart the
 * countdown, and a restart shortens the interval to 2 seconds.
 */
using System;
using System.ComponentModel;

using System.Windows;

using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.Windows;
using System.Windows.Threading;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.Locales;

namespace IxneVia.Client.Core.ViewModels
{
    public class WindowUACNotificationViewModel : BaseWindowViewModel
    {
        /// <summary>
        /// Stays null in the designer, so the start, stop and restart methods must only be called
        /// at run time.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_ClosingTimer = null;

        public WindowUACNotificationViewModel() : base("WindowUACNotification", false)
        {
            if (!UIHelper.IsInDesignTime)
            {
                m_ClosingTimer = new System.Windows.Threading.DispatcherTimer();
                // Created but not started here; nothing ticks until StartClosingTimer.
                m_ClosingTimer.Interval = TimeSpan.FromSeconds(6);

                m_ClosingTimer.Tick += new EventHandler((obj, e) =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            m_ClosingTimer.Stop();

                            WindowsManager.Instance.CloseWindow<WindowUACNotification>(true);
                        }));
                    }
                );
            }
        }

        public static readonly DependencyProperty SupportedAdminGamesProperty =
                   DependencyProperty.Register("SupportedAdminGames", typeof(ICollectionView), typeof(WindowSettingsViewModel));
        public ICollectionView SupportedAdminGames
        {
            get { return (ICollectionView)GetValue(WindowUACNotificationViewModel.SupportedAdminGamesProperty); }
            set { SetValue(WindowUACNotificationViewModel.SupportedAdminGamesProperty, value); }
        }

        internal void StartClosingTimer()
        {
            this.m_ClosingTimer.Start();
        }

        internal void StopClosingTimer()
        {
            this.m_ClosingTimer.Stop();
        }

        internal void ReStartClosingTimer()
        {
            // The 2 second interval stays in effect for any later StartClosingTimer call, since
            // nothing sets it back to 6.
            m_ClosingTimer.Interval = TimeSpan.FromSeconds(2);
            this.m_ClosingTimer.Start();
        }
    }
}
