using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.CommonUtils.Logging;

using System.Windows.Media.Effects;
using IxneVia.Kernel32;

namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// Interaction logic for WindowNotification.xaml
    /// </summary>
    public partial class WindowNotification : WindowBase
    {
        private IntPtr m_ThisHwnd;

        public WindowNotificationViewModel ViewModel { get; set; }

        public WindowNotification()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Calls from a non-UI thread re-post themselves to the dispatcher and return at once, so
        /// the hide happens later, not synchronously.
        /// </summary>
        public override void HideWindow()
        {
            // since we assume that the notification gets there from another thread and in most of the cases it is the communication thread we get an invalid thread access 
            if (!this.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new System.Action(() => this.HideWindow()));
                return;
            }
            base.HideWindow();
        }

        /// <summary>
        /// True clears the no_activate style so the window can take keyboard focus; false sets it.
        /// Nothing changes if the overlay has no properties for this handle.
        /// </summary>
        public void SetKeyboardFocusState(bool i_NewState)
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            WidgetProperties properties = LoginSession.Instance.OverlayService.GetWindowProperties(hwnd);
            if (properties == null)
                return;

            if (i_NewState == true)    // enable
                properties.style &= ~(eWidgetStyle.no_activate); // clear the flag
            else  // disable
                properties.style |= (eWidgetStyle.no_activate); // set the flag

            LoginSession.Instance.OverlayService.SetWindowProperties(hwnd, ref properties);
        }

        public void SetModel(WindowNotificationViewModel i_ViewModel)
        {
            this.ViewModel = i_ViewModel;
            this.DataContext = this.ViewModel;
        }

        /// <summary>
        /// Closing is always cancelled and turned into a hide, so the window instance is kept for
        /// later notifications.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            e.Cancel = true;
            HideWindow();
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            CommonWindowsManager.RemoveWindowFromTaskBarAndAltTab(this);
            initWindowRegion();
        }

        /// <summary>
        /// The handle is cached on load, so SetWindowRegion must not be called before the window
        /// has loaded.
        /// </summary>
        private void initWindowRegion()
        {
            m_ThisHwnd = new WindowInteropHelper(this).Handle;
        }

        /// <summary>
        /// The level counts open notifications stacked from the bottom; zero is rejected because
        /// there would be no area to show.
        /// </summary>
        internal void SetWindowRegion(int i_HighestOpenNotificationLevel)
        {
            if (i_HighestOpenNotificationLevel == 0)
                throw new ArgumentException("i_HighestOpenNotificationLevel cannot be 0");

            if (LoginSession.Instance.OverlayService.Model.InForeground == true) // because the notifications could have been initialized when in game and a WM_PAINT message wasn't sent yet
                return;

            double height = this.ActualHeight;

            // Each level adds 95 DIPs plus 75 fixed; e.g. level 2 gives 95*2+75 = 265 DIPs.
            double notificationAreaHeight = 95d * i_HighestOpenNotificationLevel + 75d;

            double top = height;

            // The region is 435 wide and anchored to the bottom, raised by a net 40; with height
            // 800 and level 2 the top is 800-265-40 = 495.
            Rect region = new Rect(0, top - notificationAreaHeight - 50 + 10, 435, notificationAreaHeight);

            int left = (int)region.Left;
            int topPoint = (int)region.Top;
            int right = (int)region.Right;
            int bottom = (int)region.Bottom;

            // The corners are converted from device-independent units to device pixels, because
            // the window region uses pixels.
            DPIHelper.FromDIToDPI(ref left, ref topPoint);
            DPIHelper.FromDIToDPI(ref right, ref bottom);

            // I always clear the area - first with the maximum area and then with the actual too small region
            Kernel32Wrapper.SetWindowRgn(m_ThisHwnd, IntPtr.Zero, true);

            IntPtr t_Region = Kernel32Wrapper.CreateRectRgn(left, topPoint, right, bottom);

            Kernel32Wrapper.SetWindowRgn(m_ThisHwnd, t_Region, true);
        }
    }
}
