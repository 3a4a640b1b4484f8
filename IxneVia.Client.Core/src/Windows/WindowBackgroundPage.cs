/*
 * Stands in as a window for an extension's background page, which has no on-screen window. The
 * window interfaces are satisfied with fixed hidden, desktop-only values and setters that do
 * nothing, and the real work is handed to a ControlBackgroudPage view that hosts the page. The
 * constructor builds the view with the start URL and subscribes to its close event. ShowWindow
 * initializes the view and raises Loaded once. Shutdown can start from the owner calling
 * CloseWindow or from the view's OnClose, and both routes end in CloseWindow, which closes the
 * view at most once and then disposes it.
 */
using Microsoft.Win32;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.Controls;
using IxneVia.Client.Core.Extensions;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.ViewModels;
using Ixnevia.Cef.Browser;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Cef.Browser.Views.Controls;
using Ixnevia.Cef.Browser.Views.Controls.WPF;
using Ixnevia.ODK.Common;
using Ixnevia.Utils;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using WindowVisibiltyType = IxneVia.Client.Core.Windows.WindowUtils.WindowVisibiltyType;

namespace IxneVia.Client.Core.Windows
{
    public class WindowBackgroundPage : IODKWindow, IWindowId, IWindowWithProperties, Ixnevia.Cef.Browser.Views.IWebBrowserControlContainer, IxneVia.BL.Interfaces.Web.IBrowserViewContainer, IBackgroundPage
    {
        /// <summary>
        /// Captured once in the constructor, so it is the dispatcher of whichever thread built this
        /// object, not necessarily the UI thread.
        /// </summary>
        private readonly System.Windows.Threading.Dispatcher _disptacher;

        /// <summary>
        /// Real browser host for the page; Browser returns it and most window calls never reach it.
        /// </summary>
        private readonly IxneVia.Client.Core.Controls.ControlBackgroudPage _view;

        /// <summary>
        /// Keeps Loaded to a single raise even though ShowWindow may be called again.
        /// </summary>
        private bool _loaded;
        public WindowBackgroundPage(string windowId, string url, IxneVia.Client.Core.ODKv2.Extension extension)
        {
            WindowID = windowId;
            Extension = extension;
            // CurrentDispatcher gives the calling thread's dispatcher, creating one if that thread
            // has none yet.
            _disptacher = Dispatcher.CurrentDispatcher;
            _view = new IxneVia.Client.Core.Controls.ControlBackgroudPage(extension, this);
            _view.StartUrl = url;
            // Lets a close started inside the view run the same teardown as CloseWindow; both
            // close paths remove this handler again.
            _view.OnClose += OnBackgroundPageVideClosed;
        }

        public IxneVia.Client.Core.ODKv2.Extension Extension { get; set; }

        /// <summary>
        /// No native window exists, so callers get a zero handle here and from HandleSafe.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                return IntPtr.Zero;
            }
        }

        public bool IsDPIAware { get { return true; } }

        public IntPtr HandleSafe
        {
            get
            {
                return IntPtr.Zero;
            }
        }

        public Dispatcher Dispatcher { get { return _disptacher; } }

        public bool IsWindowHidden { get { return true; } }

        public bool IsVisible { get { return false; } }

        public bool IsResizeable { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Reads are fixed at false and writes are ignored, the same pattern used by Opacity,
        /// WindowState, WindowPosition, WindowSize and ShowInTaskbar.
        /// </summary>
        public bool Topmost
        {
            get
            {
                return false;
            }
            set
            {

            }
        }

        public double Opacity
        {
            get
            {
                return 1;
            }
            set
            {

            }
        }

        public bool ShouldBeTopmost
        {
            get
            {
                return false;
            }
            set
            {

            }
        }

        public WindowState WindowState
        {
            get
            {
                return WindowState.Normal;
            }
            set
            {
            }
        }

        /// <summary>
        /// Reports Normal while OWWindowState below reports Hidden, so the two do not agree for
        /// this window.
        /// </summary>
        public eOWWindowState OWWindowStateSafe
        {
            get
            {
                return eOWWindowState.Normal;
            }
        }

        public eOWWindowState OWWindowState { get { return eOWWindowState.Hidden; } }

        /// <summary>
        /// Built from OWWindowState, so it always yields "hidden".
        /// </summary>
        public string OWWindowStateStr { get { return OWWindowState.ToString().ToLower(); } }

        public bool IsDesktopOnly
        {
            get
            {
                return true;
            }
        }

        public bool IsInGameDragging
        {
            get;
            set;
        }
        public bool IsDragging
        {
            get
            {
                return false;
            }
        }

        public bool IsResizing
        {
            get
            {
                return false;
            }
        }

        public bool IsMaximized
        {
            get { return false; }
        }

        public bool GrabsFocusOnDesktop
        {
            get { return false; }
            set { }
        }

        public System.Windows.Point WindowPosition
        {
            get
            {
                return new System.Windows.Point(0, 0);
            }
            set
            {

            }
        }

        public System.Windows.Size WindowSize
        {
            get
            {
                return System.Windows.Size.Empty;
            }
            set
            {

            }
        }

        /// <summary>
        /// Null rather than an empty object, so callers must check before reading properties.
        /// </summary>
        public WindowProperties WindowProperties
        {
            get { return null; }
        }

        public bool ShowInTaskbar
        {
            get
            {
                return false;
            }
            set
            {

            }
        }


        public string WindowID { get; private set; }

        /// <summary>
        /// Exposes the view through the browser-control interface expected by the container
        /// contracts.
        /// </summary>
        public Ixnevia.Cef.Browser.Views.IWebBrowserControl Browser { get { return _view; } }

        public event EventHandler WindowSizeChanged;

        public event EventHandler LocationChanged;

        public event EventHandler<DragStartedEventArgs> DragStarted;

        public event DragEvent DragCompleted;

        public event ResizeEvent ResizeCompleted;

        public event EventHandler Closed;

        public event RoutedEventHandler Loaded;

        public event EventHandler<WindowStateChangedEventArgs> WindowStateChanged;

        public event EventHandler<MonitorPropertyChangedEventsArgs> MonitorPropertyChanged;
        public Ixnevia.ODK.Common.ODKv2API.WindowType WindowType
        {
            get { return Ixnevia.ODK.Common.ODKv2API.WindowType.background; }
        }



        public bool IsRestoring { get { return false; } }

        public string WindowName
        {
            get;
            set;
        }

        public object Tag { get; set; }

        public bool IsClosing { get; private set; }

        /// <summary>
        /// Fixed at true, even before ShowWindow has raised Loaded.
        /// </summary>
        public bool IsLoadedSafe
        {
            get
            {
                return true;
            }
        }

        public double DpiScale
        {
            get
            {
                return 1;
            }
        }

        public bool IsMouseLeftButtonDown
        {
            get { return false; }
        }

        public System.Drawing.Size MinimumSize { get; set; }

        public event EventHandler<DPIChangedEventArgs> DPIChanged;

        /// <summary>
        /// Fixed at true for this window type.
        /// </summary>
        public bool DisableReportingEvents { get { return true; } }


        public event EventHandler AltF4Blocked;

        public bool IsAltF4Blocked
        {
            get
            {
                return false;
            }

            set
            {
            }
        }


        /// <summary>
        /// No screen is associated, matching GetScreen, which also returns null.
        /// </summary>
        public System.Windows.Forms.Screen Monitor
        {
            get
            {
                return null;
            }
        }

        public void SetWindowIcon(Bitmap icon)
        {
        }

        /// <summary>
        /// Init runs on every call; only the first call raises Loaded, and _loaded is set after the
        /// handlers return.
        /// </summary>
        public void ShowWindow()
        {
            _view.Init();

            if (!_loaded)
            {
                Loaded?.Invoke(this, new RoutedEventArgs());
                _loaded = true;
            }
        }

        public void HideWindow()
        {
        }

        public void CollapseWindow()
        {
        }

        public bool Focus()
        {
            return false;
        }

        /// <summary>
        /// The close handler is removed first, so any OnClose raised by _view.Close cannot re-enter
        /// here through OnBackgroundPageVideClosed.
        /// </summary>
        public void CloseWindow()
        {
            _view.OnClose -= OnBackgroundPageVideClosed;
            WindowSizeChanged = null;
            LocationChanged = null;
            DragCompleted = null;
            DragStarted = null;
            DPIChanged = null;
            Loaded = null;
            // When teardown came from the view's own close event, IsClosing is already true and
            // the view is not asked to close a second time.
            if (!IsClosing && _view != null)
                _view.Close();
            IsClosing = true;
            Extension = null;
            // Handlers of Closed already see IsClosing as true and Extension as null, and run
            // before the view is disposed.
            Closed?.Invoke(this, EventArgs.Empty);
            _view.Dispose();
            // Cleared last so that Closed is still raised once above.
            Closed = null;
        }

        /// <summary>
        /// Runs when the view closes itself; setting IsClosing before calling CloseWindow stops
        /// that method from calling back into _view.Close.
        /// </summary>
        private void OnBackgroundPageVideClosed(object sender, EventArgs e)
        {
            IsClosing = true;
            _view.OnClose -= OnBackgroundPageVideClosed;
            // Only this path clears WindowStateChanged; CloseWindow leaves it attached.
            WindowStateChanged = null;
            CloseWindow();
        }

        public void Restore()
        {

        }

        /// <summary>
        /// Refuses the drag and returns without calling onComplete.
        /// </summary>
        public bool DragWindow(Action<DragWindowCompleteArgs> onComplete = null)
        {
            return false;
        }

        public void MinimizeWindow()
        {
        }

        public void Maximize()
        {
        }

        /// <summary>
        /// Resizing is never started for a window with no on-screen frame.
        /// </summary>
        public bool TryStartDragResize(IxneVia.BL.Interfaces.Enums.eWindowDragEdge edge, ODKv2API.ODKRect conntect)
        {
            return false;
        }

        public bool ReleaseLastMouseCaptureElement()
        {
            return false;
        }

        public void BringToFront()
        {
        }

        /// <summary>
        /// Always Hidden, consistent with IsVisible being false.
        /// </summary>
        public WindowVisibiltyType IsWindowVisibleToUser()
        {
            return WindowVisibiltyType.Hidden;
        }

        public System.Windows.Forms.Screen GetScreen()
        {
            return null;
        }

        public void TrackVisibility()
        {
        }

        /// <summary>
        /// Focus requests are declined, as Focus above also returns false.
        /// </summary>
        public bool RequestInGameFocus()
        {
            return false;
        }
    }
}
