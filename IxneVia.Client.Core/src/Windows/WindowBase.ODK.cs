using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using Ixnevia.Cef.Browser.Views.Controls;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.ViewModels;
using Screen = System.Windows.Forms.Screen;

namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// What the apps' windows (IODKWindow) need of their base: the native handle, the drag and
    /// resize state and events, the monitor the window is on, and following the state an app's
    /// view model asks for (WindowODKGenericViewModel).
    /// </summary>
    public partial class WindowBase
    {
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_SIZE = 0xF000;
        private const int WM_ENTERSIZEMOVE = 0x0231;
        private const int WM_EXITSIZEMOVE = 0x0232;

        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        protected readonly ScreenInfoHelper _screenInfo = new ScreenInfoHelper();
        protected IntPtr _handle;
        protected bool _restoring;
        protected double m_InitialWindowLeft;
        protected double m_InitialWindowTop;
        private Size m_SizeAtSizeMoveStart;

        public event EventHandler<DragStartedEventArgs> DragStarted;
        public event ResizeEvent ResizeCompleted;
        public event EventHandler<MonitorPropertyChangedEventsArgs> MonitorPropertyChanged;

        /// <summary>
        /// The native handle (zero before the window has one); on the GUI thread.
        /// </summary>
        public IntPtr Handle => new WindowInteropHelper(this).Handle;

        /// <summary>
        /// The native handle as it was when the window got it; from any thread.
        /// </summary>
        public IntPtr HandleSafe => _handle;

        public bool IsClosing { get; private set; }

        public bool IsDragging { get; private set; }

        public bool IsInGameDragging { get; set; }

        public bool IsResizing { get; private set; }

        /// <summary>
        /// Where the mouse went down on the window (screen, device-independent units); null after it
        /// went up.
        /// </summary>
        public Point? MouseDownPosition { get; protected set; }

        public double DpiScale => VisualTreeHelper.GetDpi(this).DpiScaleX;

        /// <summary>
        /// The properties of the window's view model.
        /// </summary>
        public WindowProperties WindowPropertiesVM => BaseWindowVM?.WindowProperties;

        /// <summary>
        /// What the window's id tells about the window (GetWindowConfigurationByWindowID).
        /// </summary>
        public WindowConfiguration WindowConfiguration { get; protected set; }

        protected WindowConfiguration GetWindowConfigurationByWindowID(string i_WindowID)
        {
            return new WindowConfiguration(i_WindowID);
        }

        /// <summary>
        /// Called once the window is loaded.
        /// </summary>
        protected virtual void OnLoaded()
        {
        }

        /// <summary>
        /// Called when the user ended resizing the window; ResizeCompleted is raised after it.
        /// </summary>
        protected virtual void OnResizingEnded()
        {
        }

        public void ShowWindow()
        {
            Show();
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
        }

        public void BringToFront()
        {
            ShowWindow();
            Activate();
        }

        public Screen GetScreen()
        {
            return Screen.FromHandle(Handle);
        }

        /// <summary>
        /// Tells the listeners the monitor the window is on (_screenInfo) changed.
        /// </summary>
        protected void NotifyMonitorChanged()
        {
            MonitorPropertyChanged?.Invoke(this, new MonitorPropertyChangedEventsArgs(_screenInfo.Monitor));
        }

        /// <summary>
        /// Lets the user resize the window with the mouse from the edge (the left button must be
        /// down). False for no edge or before the window has a handle.
        /// </summary>
        protected bool DragResize(eWindowDragEdge i_Edge)
        {
            int sizeCode;
            switch (i_Edge)
            {
                case eWindowDragEdge.Left: sizeCode = 1; break;
                case eWindowDragEdge.Right: sizeCode = 2; break;
                case eWindowDragEdge.Top: sizeCode = 3; break;
                case eWindowDragEdge.TopLeft: sizeCode = 4; break;
                case eWindowDragEdge.TopRight: sizeCode = 5; break;
                case eWindowDragEdge.Bottom: sizeCode = 6; break;
                case eWindowDragEdge.BottomLeft: sizeCode = 7; break;
                case eWindowDragEdge.BottomRight: sizeCode = 8; break;
                default: return false;
            }

            IntPtr handle = Handle;
            if (handle == IntPtr.Zero)
            {
                return false;
            }

            ReleaseCapture();
            SendMessage(handle, WM_SYSCOMMAND, new IntPtr(SC_SIZE + sizeCode), IntPtr.Zero);
            return true;
        }

        private void hookWindowMessages()
        {
            _handle = Handle;
            HwndSource.FromHwnd(_handle)?.AddHook(sizeMoveHook);
        }

        private IntPtr sizeMoveHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_ENTERSIZEMOVE)
            {
                m_SizeAtSizeMoveStart = new Size(ActualWidth, ActualHeight);
                IsResizing = true;
            }
            else if (msg == WM_EXITSIZEMOVE)
            {
                IsResizing = false;
                if (m_SizeAtSizeMoveStart != new Size(ActualWidth, ActualHeight))
                {
                    OnResizingEnded();
                    ResizeCompleted?.Invoke(this, ActualWidth, ActualHeight);
                }
            }

            return IntPtr.Zero;
        }
    }
}
