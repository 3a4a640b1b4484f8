/*
 * Shows a toast-style notification that places itself near the bottom-right of the working area
 * and is hidden rather than closed. Any close, including one from the close button, is cancelled
 * and turned into a hide, so the same window instance can be shown again. The view model's closing
 * timer is paused while the pointer is over the grid and restarted when the pointer leaves.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;


using System.Windows.Interop;

using IxneVia.Client.Core.ViewModels;

using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.Controls;

namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// Interaction logic for WindowUACNotification.xaml
    /// </summary>
    public partial class WindowUACNotification : WindowBase
    {
        public WindowUACNotification()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (!UIHelper.IsInDesignTime)
            {
                // The offsets are fixed at 20 units from the right edge and 130 from the bottom,
                // measured against the window's own Width and Height.
                this.Left = CommonWindowsManager.EffectivetWidth - this.Width - 20;
                this.Top = CommonWindowsManager.EffectiveHeight - this.Height - 130;
            }
        }

        // Hides the window by lowering the opacity to 0.
        public void HideWindow()
        {
            // Calls from other threads are queued on the window's dispatcher and return at once,
            // without waiting for the hide to happen.
            if (!this.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(
                    (Action)(() => { this.HideWindow(); }));
                return;
            }

            this.Opacity = 0;
            this.FadedHide();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            //Hide the Window when the user tries to close it (notifications with toast behavior are not supposed to close)
            base.OnClosing(e);
            e.Cancel = true;
            this.HideWindow();
        }

        //Admin supported games UI specific
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Clearing the selection straight away keeps the list from showing any item as
            // selected.
            AdminSupportedGamesListBox.SelectedItem = null;

        }


        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            (DataContext as IxneVia.Client.Core.ViewModels.WindowUACNotificationViewModel).StopClosingTimer();
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            (DataContext as IxneVia.Client.Core.ViewModels.WindowUACNotificationViewModel).ReStartClosingTimer();
        }

    }
}
