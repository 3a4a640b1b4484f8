/*
 * Waits a fixed delay off the UI thread, then records whichever window is in the foreground, sends
 * it a notification message and raises this window as topmost, opening it through WindowsManager
 * if it is not yet visible. Either answer button closes the window and then returns the recorded
 * window to the foreground with a second notification message.
 */
using System.Windows;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;
using System;
using IxneVia.Kernel32;

namespace IxneVia.Client.Core
{
    /// <summary>
    /// Interaction logic for WindowQuestionMsg.xaml
    /// </summary>
    public partial class WindowQuestionMsg : WindowBase
    {
        IntPtr m_GameWindowHandle;

        /// <summary>
        /// Delay in seconds; multiplied by 1000 for Thread.Sleep, so 10 gives a 10000 ms wait.
        /// </summary>
        int k_SecondsToWaitBeforeMinimizingGameToShowWindowsMessage = 10;

        public WindowQuestionMsg()
        {
            InitializeComponent();
        }

        private void buttonYes_Clicked(object sender, RoutedEventArgs e)
        {
            Close();
            restoreGameWindow();
        }

        private void buttonNo_Clicked(object sender, RoutedEventArgs e)
        {
            Close();
            restoreGameWindow();
        }

        public void ShowWindowInDelay()
        {
            Action showMessageDelayed = () =>
            {
                // This sleep runs on a thread-pool thread started by the delegate's BeginInvoke,
                // so the UI thread stays responsive; the work that touches the window is then sent
                // back through the Dispatcher.
                System.Threading.Thread.Sleep(k_SecondsToWaitBeforeMinimizingGameToShowWindowsMessage * 1000);
                Dispatcher.BeginInvoke(new Action(
                    () =>
                    {
                        // The handle is taken when the delay ends, not when ShowWindowInDelay is
                        // called, and restoreGameWindow later acts on that same handle.
                        m_GameWindowHandle = IxneVia.Kernel32.Kernel32Wrapper.GetForegroundWindow();
                        IxneVia.Kernel32.Kernel32Wrapper.SendNotifyMessage(m_GameWindowHandle, 274, (IntPtr)61472, (IntPtr)0);
                        Topmost = true;
                        // Opening through WindowsManager happens only when the window is not
                        // already visible.
                        if (!IsVisible)
                            WindowsManager.Instance.OpenWindow<WindowQuestionMsg>();
                    }));
            };

            showMessageDelayed.BeginInvoke(null, null);
        }

        private void restoreGameWindow()
        {
            IxneVia.Kernel32.Kernel32Wrapper.SetForegroundWindow(m_GameWindowHandle);
            IxneVia.Kernel32.Kernel32Wrapper.SendNotifyMessage(m_GameWindowHandle, 274, (IntPtr)61728, (IntPtr)0);
        }
    }
}
