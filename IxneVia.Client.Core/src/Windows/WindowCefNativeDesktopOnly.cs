using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Threading;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Cef.Browser.Views.Controls;
using Ixnevia.Cef.Browser.Views.Controls.Forms;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.Client.CommonUtils.Interfaces;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Web;
using Xilium.CefGlue;
using WindowVisibiltyType = IxneVia.Client.Core.Windows.WindowUtils.WindowVisibiltyType;

namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// An app window kept on the desktop as a native (Windows Forms) window, with the page in a
    /// windowed browser filling it. The browser control holds the app's APIs. Sizes given to it
    /// are device pixels; its state follows the form's (normal, minimized, maximized) and its
    /// visibility (hidden), and closing the form closes it.
    /// </summary>
    public class WindowCefNativeDesktopOnly : FormBrowserView, IODKWindow
    {
        private readonly Dispatcher m_Dispatcher = Dispatcher.CurrentDispatcher;
        private readonly OdkWindowProperties m_Properties = new OdkWindowProperties { IsAlwaysDesktopOnly = true };
        private NativeBrowserControl m_Browser;
        private eOWWindowState m_State = eOWWindowState.Hidden;
        private bool m_Loaded;

        public WindowCefNativeDesktopOnly(string i_WindowId)
        {
            WindowID = i_WindowId;
            StartPosition = FormStartPosition.Manual;
        }

        public string WindowID { get; private set; }
        public string WindowName { get; set; }
        public Extension Extension { get; set; }
        public WindowProperties WindowProperties => m_Properties;
        public IWebBrowserControl Browser => m_Browser;
        public global::Ixnevia.ODK.Common.ODKv2API.WindowType WindowType => global::Ixnevia.ODK.Common.ODKv2API.WindowType.Desktop;
        public Dispatcher Dispatcher => m_Dispatcher;

        /// <summary>
        /// The window opens at its default rectangle, not where it was left.
        /// </summary>
        public bool UseDefaultSizeAndLocation
        {
            get => m_Properties.UseDefaultSizeAndLocation;
            set => m_Properties.UseDefaultSizeAndLocation = value;
        }

        /// <summary>
        /// Makes the browser control that fills the window; its browser is made with the window's
        /// handle.
        /// </summary>
        public void Init(string i_StartUrl, Extension i_Extension)
        {
            Extension = i_Extension;
            m_Browser = new NativeBrowserControl(this, i_Extension) { Dock = DockStyle.Fill, StartUrl = i_StartUrl };
            Controls.Add(m_Browser);
            base.Init();
        }

        #region State

        public string Title { get => Text; set => Text = value; }
        public bool IsVisible => Visible;
        public bool IsWindowHidden => !Visible;
        public bool Topmost { get => TopMost; set => TopMost = value; }
        public bool ShouldBeTopmost { get; set; }
        public bool IsDesktopOnly => true;
        public bool IsMaximized => base.WindowState == FormWindowState.Maximized;
        public bool IsClosing { get; private set; }
        public bool IsLoadedSafe => m_Loaded;
        public bool IsRestoring => _restoring;
        public bool DisableReportingEvents => false;
        public eOWWindowState OWWindowState => m_State;
        public eOWWindowState OWWindowStateSafe => m_State;
        public string OWWindowStateStr => m_State.ToString().ToLower();
        public bool IsDPIAware => true;
        public System.Windows.Forms.Screen Monitor => GetScreen();

        System.Windows.WindowState IODKWindow.WindowState
        {
            get
            {
                switch (base.WindowState)
                {
                    case FormWindowState.Minimized:
                        return System.Windows.WindowState.Minimized;
                    case FormWindowState.Maximized:
                        return System.Windows.WindowState.Maximized;
                    default:
                        return System.Windows.WindowState.Normal;
                }
            }
            set
            {
                switch (value)
                {
                    case System.Windows.WindowState.Minimized:
                        Minimize();
                        break;
                    case System.Windows.WindowState.Maximized:
                        Maximize();
                        break;
                    default:
                        Restore();
                        break;
                }
            }
        }

        protected override void OnClientStateChanged(FormWindowState prevState, FormWindowState newState)
        {
            refreshState();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            refreshState();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            m_Loaded = true;
            Loaded?.Invoke(this, new RoutedEventArgs());
        }

        protected override void OnResizeEnd(EventArgs e)
        {
            base.OnResizeEnd(e);
            ResizeCompleted?.Invoke(this, Width, Height);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            WindowSizeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Alt+F4 is refused while it is blocked, and reported through AltF4Blocked.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (IsAltF4Blocked && e.CloseReason == CloseReason.UserClosing && !IsClosing)
            {
                e.Cancel = true;
                AltF4Blocked?.Invoke(this, EventArgs.Empty);
                return;
            }

            IsClosing = true;
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            setState(eOWWindowState.Closed);
            base.OnFormClosed(e);
            m_Browser?.Close();
        }

        private void refreshState()
        {
            if (m_State == eOWWindowState.Closed)
                return;

            if (!Visible)
                setState(eOWWindowState.Hidden);
            else if (base.WindowState == FormWindowState.Minimized)
                setState(eOWWindowState.Minimized);
            else if (base.WindowState == FormWindowState.Maximized)
                setState(eOWWindowState.Maximized);
            else
                setState(eOWWindowState.Normal);
        }

        private void setState(eOWWindowState i_State)
        {
            if (m_State == i_State)
                return;

            eOWWindowState prev = m_State;
            m_State = i_State;
            WindowStateChanged?.Invoke(this, new WindowStateChangedEventArgs(i_State, prev));
        }

        public void ShowWindow()
        {
            Show();
            if (base.WindowState == FormWindowState.Minimized)
                Restore();
        }

        public void HideWindow() => Hide();

        public void CollapseWindow() => Hide();

        public void MinimizeWindow() => Minimize();

        public void CloseWindow()
        {
            IsClosing = true;
            Close();
        }

        #endregion

        #region Place and size

        public System.Windows.Point WindowPosition
        {
            get => new System.Windows.Point(Left, Top);
            set => Location = new System.Drawing.Point((int)value.X, (int)value.Y);
        }

        public System.Windows.Size WindowSize
        {
            get => new System.Windows.Size(Width, Height);
            set => Size = new System.Drawing.Size((int)value.Width, (int)value.Height);
        }

        public bool IsDragging => _dragging;
        public bool IsInGameDragging { get; set; }
        public bool IsResizing { get; private set; }
        public bool IsMouseLeftButtonDown => (MouseButtons & MouseButtons.Left) != 0;

        /// <summary>
        /// The system moves the window (a caption drag); true once the move started.
        /// </summary>
        public bool DragWindow(Action<DragWindowCompleteArgs> onComplete = null)
        {
            DragStarted?.Invoke(this, new DragStartedEventArgs(0, 0));
            _dragging = true;
            ResizeWindow((int)Win32API.WindowNCHandles.HTCAPTION);
            _dragging = false;
            onComplete?.Invoke(new DragWindowCompleteArgs { Success = true });
            return true;
        }

        /// <summary>
        /// The system resizes the window from the given edge.
        /// </summary>
        public bool TryStartDragResize(IxneVia.BL.Interfaces.Enums.eWindowDragEdge edge, ODKv2API.ODKRect conntect)
        {
            if (!IsResizeable)
                return false;

            Win32API.WindowNCHandles handle;
            switch (edge)
            {
                case IxneVia.BL.Interfaces.Enums.eWindowDragEdge.Left: handle = Win32API.WindowNCHandles.HTLEFT; break;
                case IxneVia.BL.Interfaces.Enums.eWindowDragEdge.Right: handle = Win32API.WindowNCHandles.HTRIGHT; break;
                case IxneVia.BL.Interfaces.Enums.eWindowDragEdge.Top: handle = Win32API.WindowNCHandles.HTTOP; break;
                case IxneVia.BL.Interfaces.Enums.eWindowDragEdge.Bottom: handle = Win32API.WindowNCHandles.HTBOTTOM; break;
                case IxneVia.BL.Interfaces.Enums.eWindowDragEdge.TopLeft: handle = Win32API.WindowNCHandles.HTTOPLEFT; break;
                case IxneVia.BL.Interfaces.Enums.eWindowDragEdge.TopRight: handle = Win32API.WindowNCHandles.HTTOPRIGHT; break;
                case IxneVia.BL.Interfaces.Enums.eWindowDragEdge.BottomLeft: handle = Win32API.WindowNCHandles.HTBOTTOMLEFT; break;
                case IxneVia.BL.Interfaces.Enums.eWindowDragEdge.BottomRight: handle = Win32API.WindowNCHandles.HTBOTTOMRIGHT; break;
                default: return false;
            }

            IsResizing = true;
            ResizeWindow((int)handle);
            IsResizing = false;
            return true;
        }

        #endregion

        #region Focus and desktop

        public bool GrabsFocusOnDesktop { get; set; }
        public bool IsAltF4Blocked { get; set; }
        public IntPtr HandleSafe => IsHandleCreated ? Handle : IntPtr.Zero;

        public bool RequestInGameFocus() => false;

        public void BringToFront()
        {
            ShowWindow();
            Activate();
        }

        public bool ReleaseLastMouseCaptureElement()
        {
            Capture = false;
            return true;
        }

        public void SetWindowIcon(Bitmap icon)
        {
            Icon = System.Drawing.Icon.FromHandle(icon.GetHicon());
        }

        public WindowVisibiltyType IsWindowVisibleToUser() => Visible && base.WindowState != FormWindowState.Minimized ? WindowVisibiltyType.Full : WindowVisibiltyType.Hidden;

        public void TrackVisibility()
        {
        }

        #endregion

        public event EventHandler WindowSizeChanged;
        public event EventHandler<DragStartedEventArgs> DragStarted;
        public event DragEvent DragCompleted;
        public event ResizeEvent ResizeCompleted;
        public event EventHandler AltF4Blocked;
        public event RoutedEventHandler Loaded;
        public event EventHandler<WindowStateChangedEventArgs> WindowStateChanged;

        /// <summary>
        /// The windowed browser filling the window; it holds the app's APIs. Its browser is made
        /// as a child of the control once the control has a handle, and follows its size.
        /// </summary>
        private class NativeBrowserControl : BrowserViewControl, IWebBrowserControl, IIxneviaApiContainer
        {
            private readonly WindowCefNativeDesktopOnly m_Window;
            private readonly Extension m_Extension;
            private readonly IxneviaApiContainer m_Api;
            private readonly Ixnevia.Cef.Browser.Views.WebBrowser m_WebBrowser;

            public NativeBrowserControl(WindowCefNativeDesktopOnly i_Window, Extension i_Extension)
            {
                m_Window = i_Window;
                m_Extension = i_Extension;
                m_WebBrowser = new Ixnevia.Cef.Browser.Views.WebBrowser(this);
                WebBrowser = m_WebBrowser;
                m_Api = new IxneviaApiContainer(this, i_Extension);
            }

            IWebBrowser IWebBrowserControl.WebBrowser => m_WebBrowser;
            public IxneVia.BL.Interfaces.Web.IBrowserViewContainer Container => m_Window;
            public Dispatcher Dispatcher => m_Window.Dispatcher;
            public int RendererProcessId { get; set; }
            public string StartUrl { get; set; }
            public string CurrentUrl => m_WebBrowser.CurrentUrl;
            public double ScaleFactor => m_Window.DpiScale;
            public string DisplayName { get; set; }
            public bool UseTransparency { get; set; }
            public bool FullScreenMode { get; set; }
            public bool InGameOnly { get => false; set { } }
            public bool IsDesktopOnly { get => true; set { } }
            public bool EnableSharedTexture { get => false; set { } }
            public System.Windows.Size ControlSize => new System.Windows.Size(Width, Height);
            public DateTime LastMouseButtonUp { get; private set; }
            public bool IsLoading => m_WebBrowser.IsLoading;
            public bool IsOldStyleDevTools { get; set; }
            public bool DevToolsAsWindow { get; set; }
            public bool DisableBlur { get; set; }
            public bool CaptureMouseOnMouseDown { get; set; }
            public string FullDevToolsUrl => null;
            public Region DragableRegion { get; set; }

            #region App APIs

            public global::Ixnevia.ODK.Common.ODKv2API.IIxneviaAPI IxneviaApi => ((IIxneviaApiContainer)m_Api).IxneviaApi;
            public bool HasInternalApi => m_Api.HasInternalApi;
            public IxneviaInternalApi IxneviaInternal => m_Api.IxneviaInternal;
            public bool HasStoreApi => m_Api.HasStoreApi;
            public ODKv2.Store.IxneviaStoreApi IxneviaStoreAPI => m_Api.IxneviaStoreAPI;

            public void InitODK(Extension extension, string url, CreateWindowData windowData) => m_Api.InitODK(extension, url, windowData);

            public Dictionary<string, object> GetWebBrowserExtraInfo() => m_Api.GetWebBrowserExtraInfo();

            #endregion

            /// <summary>
            /// The browser is made as a child of this control, filling it.
            /// </summary>
            protected override void OnHandleCreated(EventArgs e)
            {
                base.OnHandleCreated(e);
                if (m_WebBrowser.Client == null)
                    m_WebBrowser.Client = new IxneviaExtensionWindowCefClient(m_WebBrowser, new CefExtensionWindowDelegate(this, m_Extension, null));

                CefWindowInfo windowInfo = CefWindowInfo.Create();
                windowInfo.SetAsChild(Handle, new CefRectangle(0, 0, Width, Height));
                m_WebBrowser.Init(StartUrl, windowInfo, new CefBrowserSettings());
            }

            protected override void OnSizeChanged(EventArgs e)
            {
                base.OnSizeChanged(e);
                IntPtr child = m_WebBrowser.Host?.GetWindowHandle() ?? IntPtr.Zero;
                if (child != IntPtr.Zero)
                    Win32API.SetWindowPos(child, 0, 0, 0, Width, Height, 0x0004 | 0x0010);
            }

            protected override void OnMouseUp(MouseEventArgs e)
            {
                base.OnMouseUp(e);
                LastMouseButtonUp = DateTime.Now;
            }

            public bool SetCursor(IntPtr cursorHandle, bool isCustom)
            {
                Cursor = new Cursor(cursorHandle);
                return true;
            }

            public bool OnPreKeyEvent(CefKeyEvent keyEvent) => false;
            public void SetPopupSize(CefRectangle rect) { }
            public void SetPopupVisibility(bool visible) { }
            public bool RenderProcessTerminated(bool crashed, ProcessTerminationStatus? reason = null) => false;

            public void GetScreenPoint(int viewX, int viewY, ref int screenX, ref int screenY)
            {
                System.Drawing.Point point = PointToScreen(new System.Drawing.Point(viewX, viewY));
                screenX = point.X;
                screenY = point.Y;
            }

            public bool GetScreenRect(ref int x, ref int y, ref int width, ref int height)
            {
                Rectangle rect = RectangleToScreen(ClientRectangle);
                x = rect.X;
                y = rect.Y;
                width = rect.Width;
                height = rect.Height;
                return true;
            }

            public void ExitFullScreenMode() => FullScreenMode = false;
            public void OnBrowserViewCreated() { }
            public object GetParent() => m_Window;
            public void SimulateMouseClick(System.Windows.Point position) { }

            /// <summary>
            /// Closes the browser and drops the app's APIs; the window closes with it.
            /// </summary>
            public void Close()
            {
                m_Api.Dispose();
                m_WebBrowser.Dispose();
                if (!m_Window.IsClosing)
                    m_Window.CloseWindow();
            }

            public void ShowDevtools(CefBrowserHost origin, IntPtr windowHandle) { }
            public void InvalidateCefClient(IWebBrowser origin = null) { }
            public bool RequestMouseRegionEvents(Rect rect, string id, MouseEventEventArgs.MouseEventType? types = null, bool overrideExisting = true) => false;
            public bool RemoveRequestMouseRegionEvents(Rect rect, string id) => false;
            public IWebBrowser OpenPopup(string url, CefWindowInfo windowInfo, CefPopupFeatures popupFeatures) => null;
            public void OnTooltip(string text) { }
            public System.Windows.Forms.Screen GetScreen() => m_Window.GetScreen();
            public void RequestFocus() => Focus();

            public event EventHandler<MouseEventEventArgs> OnMouseEvent;
            public event EventHandler<MouseRegionEventEventArgs> OnMouseRegionEvent;
            public event EventHandler<DragableAreaClickEventArgs> DragableAreaMouseDown;
            public event PropertyChangedEventHandler PropertyChanged;
        }
    }
}
