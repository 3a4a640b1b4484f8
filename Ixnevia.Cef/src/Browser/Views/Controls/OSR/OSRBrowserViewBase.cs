/*
 * Hosts a CEF browser off-screen (windowless) and couples it to a hidden native window whose move,
 * resize, focus and mouse callbacks come back into this view. A derived class calls CreateBrowser,
 * which creates that window, sets up windowless CefWindowInfo and initialises the WebBrowser with
 * a client from CreateCefClient. Input from the window is forwarded to the CEF browser host and
 * then raised as the view's own mouse and mouse-region events. CEF paint callbacks arrive at
 * HandleViewPaint, which raises OSRRender and passes the pixel buffer to the OnPaintView override.
 * Many IWebBrowserControl members return fixed values or do nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using Ixnevia.Cef.Browser.Views.Controls.WPF;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.CEF;
using IxneVia.BL.Interfaces.Web;
using IxneVia.Client.CommonUtils.Interfaces;
using IxneVia.Client.CommonUtils.Logging;
using Xilium.CefGlue;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Windows.Size;
using Point = System.Windows.Point;
using System.Windows.Threading;
using Win32API = Ixnevia.Cef.Browser.Views.Controls.Win32API;

namespace Ixnevia.Cef.Browser.Views.Controls.OSR
{
    public abstract class OSRBrowserViewBase : IWebBrowserControl, INotifyPropertyChanged, IDisposable, IOSRBrowserControl
    {
        /// <summary>
        /// Calls the Win32 cursor API directly on the calling thread; the two-argument overload
        /// below marshals onto the Dispatcher before calling this.
        /// </summary>
        public void SetCursor(IntPtr cursor)
        {
            Win32API.SetCursor(cursor);
        }

        protected abstract IWebBrowser CreatePopupWindow(string url, CefPopupFeatures popupFeatures);
        protected abstract CefClient CreateCefClient();
        /// <summary>
        /// Only the ControlSize setter takes this lock, so the compare, the assignment and
        /// OnSizeChanged all run under it.
        /// </summary>
        protected object _sync = new object();

        /// <summary>
        /// Created in CreateBrowser and disposed and nulled in Dispose; while it is null, Handle
        /// reports IntPtr.Zero, which makes OpenPopup return null.
        /// </summary>
        private OSRNativeWindow _dummyHWND;

        public IntPtr Handle => _dummyHWND?.Handle ?? IntPtr.Zero;
        protected Rectangle _popUpRectangle = Rectangle.Empty;
        /// <summary>
        /// Captures the dispatcher of the thread that constructs the view; Close, OpenPopup and
        /// SetCursor marshal their work onto it.
        /// </summary>
        private Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        private Size _size = new Size(100, 100);
        private Point _location = new Point(0, 0);

        public virtual System.Windows.Point WindowPosition
        {
            get => _location;
            // An equal value is ignored, so OnLocationChanged runs only on a real move;
            // OnWindowMoved is the internal caller.
            set
            {
                if (value == _location)
                    return;

                _location = value;
                OnLocationChanged();
            }
        }

        public event EventHandler<MouseEventEventArgs> OnMouseEvent;
        public event EventHandler<MouseRegionEventEventArgs> OnMouseRegionEvent;
        public event EventHandler<DragableAreaClickEventArgs> DragableAreaMouseDown;
        protected readonly WebBrowser _webView;
        public int RendererProcessId { get; set; }
        public IWebBrowser WebBrowser => _webView;
        public IBrowserViewContainer Container => BrowserViewContainer;
        public event EventHandler<OSRRenderEventArgs> OSRRender;

        public Dispatcher Dispatcher => _dispatcher;

        private bool _init;

        public OSRBrowserViewBase()
        {
            _webView = new WebBrowser(this);
        }

        public string StartUrl { get; set; }

        public string CurrentUrl { get; set; }
        /// <summary>
        /// Fixed at 1.0 and passed to the mouse tracker when hit-testing regions.
        /// </summary>
        public double ScaleFactor => 1.0;
        public string DisplayName { get; set; }

        /// <summary>
        /// This and the similar properties below return constants and discard writes, so assigning
        /// them has no effect on what they report.
        /// </summary>
        public bool UseTransparency
        {
            get => true;
            set { }
        }

        public bool FullScreenMode
        {
            get => false;
            set { }
        }

        public bool InGameOnly
        {
            get => true;
            set { }
        }

        public bool IsDesktopOnly
        {
            get => false;
            set { }
        }

        public bool EnableSharedTexture
        {
            get => false;
            set { }
        }

        public object Tag { get; set; }

        public virtual Size ControlSize
        {
            get => _size;
            // Compares and assigns under _sync and notifies CEF through OnSizeChanged only when
            // the size differs.
            set
            {
                lock (_sync)
                {
                    if (value == _size)
                        return;

                    _size = value;
                    OnSizeChanged();
                }
            }
        }

        public DateTime LastMouseButtonUp { get; set; }
        public bool IsLoading => _webView?.IsLoading ?? false;

        public bool IsOldStyleDevTools { get; set; }
        public bool DevToolsAsWindow { get; set; }
        public bool DisableBlur { get; set; }
        public bool CaptureMouseOnMouseDown { get; set; }
        public string FullDevToolsUrl { get; }

        private bool _isResizable;
        public bool IsResizeable
        {
            get => _isResizable;
            // Pushes the change to the native window when one exists; before CreateBrowser the
            // value is only stored.
            set
            {
                if (value == _isResizable)
                    return;

                _isResizable = value;
                _dummyHWND?.UpdateResizeable();
            }
        }

        private Region _dragableRegion;

        public Region DragableRegion
        {
            get => _dragableRegion;
            // Stores a clone, so the caller keeps ownership of the Region it passed; the previous
            // clone is disposed only after the new one is in place, and setting null just disposes
            // the old one.
            set
            {
                if (value == _dragableRegion)
                    return;

                Region old = _dragableRegion;

                _dragableRegion = value?.Clone();

                old?.Dispose();
            }
        }

        public bool EnableDirectRendering
        {
            get => true;
            set { }
        }

        public bool EnableOptimizedAccelection { get; set; }
        public bool IsMouseLeftButtonDown => OSRNativeWindow.IsLeftButtonDown();

        /// <summary>
        /// BeginInvoke only queues Dispose, so this returns before disposal has happened.
        /// </summary>
        public virtual void Close()
        {
            if (Dispatcher != null)
            {
                Dispatcher?.BeginInvoke(new Action(() => { Dispose(); }));
            }
            else
            {
                Dispose();
            }
        }

        /// <summary>
        /// Disposes the native window before the web browser, then clears every event so
        /// subscribers get no further callbacks; _webView itself is not nulled.
        /// </summary>
        public virtual void Dispose()
        {
            _dummyHWND?.Dispose();
            _dummyHWND = null;
            _webView?.Dispose();
            OnMouseEvent = null;
            OnMouseRegionEvent = null;
            OSRRender = null;
            DragableAreaMouseDown = null;
        }

        public void ExitFullScreenMode()
        {
        }

        public object GetParent()
        {
            return this;
        }

        public System.Windows.Forms.Screen GetScreen()
        {
            return System.Windows.Forms.Screen.PrimaryScreen;
        }

        /// <summary>
        /// The view coordinates are not used: with WindowPosition (200,150) and view point (10,10),
        /// the result is (200,150), truncated to int.
        /// </summary>
        public void GetScreenPoint(int viewX, int viewY, ref int screenX, ref int screenY)
        {
            screenX = (int)WindowPosition.X;
            screenY = (int)WindowPosition.Y;
        }

        /// <summary>
        /// x and y are left as passed; width and height come from ControlSize truncated, so 800.6
        /// becomes 800, and the call always reports success.
        /// </summary>
        public bool GetScreenRect(ref int x, ref int y, ref int width, ref int height)
        {
            width = (int) ControlSize.Width;
            height = (int) ControlSize.Height;
            return true;
        }

        public virtual Dictionary<string, object> GetWebBrowserExtraInfo()
        {
            return null;
        }

        public void InvalidateCefClient(IWebBrowser origin = null)
        {
            if(_webView == null) 
                return;

            var client = _webView.Client;
        }

        /// <summary>
        /// Pushes the current IsVisible to both the browser and the native window once CEF reports
        /// the view created.
        /// </summary>
        public virtual void OnBrowserViewCreated()
        {
            OnVisibilityChanged();
        }

        public bool OnPreKeyEvent(CefKeyEvent keyEvent)
        {
            return false;
        }

        public void OnTooltip(string text)
        {
        }

        public virtual bool IsVisible { get; }

        /// <summary>
        /// Handle is checked before dispatching and again inside, because a queued Dispose from
        /// Close can run in between. Invoke is synchronous, so popupView is assigned before the
        /// return. Any exception is swallowed and null is returned. The popup's transparency
        /// defaults to true when it has no Control.
        /// </summary>
        public virtual IWebBrowser OpenPopup(string url, CefWindowInfo windowInfo, CefPopupFeatures popupFeatures)
        {
            IWebBrowser popupView = null;
            if (Handle == IntPtr.Zero)
                return popupView;

            Dispatcher?.Invoke(() =>
            {
                try
                {
                    if (Handle == IntPtr.Zero)
                        return;

                    popupView = CreatePopupWindow(url, popupFeatures);
                    windowInfo?.SetAsWindowless(IntPtr.Zero, popupView.Control?.UseTransparency ?? true);
                }
                catch
                {
                }
            });
            return popupView;
        }

        public bool RenderProcessTerminated(bool crashed, ProcessTerminationStatus? reason = null)
        {
            return false;
        }

        public void RequestFocus()
        {
        }

        public bool RemoveRequestMouseRegionEvents(Rect rect, string id)
        {
            // Before any region was requested there is no tracker, so this returns false.
            return _mouseTracker?.RemoveRequestMouseRegionEvents(rect, id) ?? false;
        }

        public bool RequestMouseRegionEvents(Rect rect, string id, MouseEventEventArgs.MouseEventType? types = null, bool overrideExisting = true)
        {
            // The tracker is created lazily on the first region request.
            _mouseTracker = _mouseTracker ?? new MouseTracker();
            return _mouseTracker.RequestMouseRegionEvents(rect, id, types, overrideExisting);
        }

        public virtual bool SetCursor(IntPtr cursorHandle, bool isCustom)
        {
            // Custom cursors are applied synchronously via Invoke, the rest are queued with
            // BeginInvoke; either way the method reports false.
            if (isCustom)
            {
                Dispatcher?.Invoke(() => { SetCursor(cursorHandle); });
            }
            else
            {
                Dispatcher?.BeginInvoke(new Action(() => { SetCursor(cursorHandle); }));
            }

            return false;
        }

        public void SetPopupSize(CefRectangle rect)
        {
            // Only recorded here; SetPopupVisibility uses it to tell whether a popup is currently
            // shown.
            _popUpRectangle = new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
        }

        public void SetPopupVisibility(bool visible)
        {
            // Acts only when hiding a popup that has a recorded rectangle: it clears the rectangle
            // and invalidates the view so CEF repaints without the popup.
            if (visible || _popUpRectangle.IsEmpty)
                return;

            _popUpRectangle = Rectangle.Empty;
            _webView?.Host?.Invalidate(CefPaintElementType.View);
        }

        public void ShowDevtools(CefBrowserHost origin, IntPtr windowHandle)
        {
        }

        public void SimulateMouseClick(Point position)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected static ILogger _logger = LogHelper.GetLogger(false);

        public void HandleViewPaint(CefRectangle[] dirtyRects, IntPtr buffer, int width, int height, bool isPopup)
        {
            try
            {
                // OSRRender is raised before the buffer is handed on, and always with false.
                OSRRender?.Invoke(this, new OSRRenderEventArgs(false));

                // Only the first dirty rectangle is used; an empty array throws here and ends in
                // the log below.
                var dirty = new Rectangle(dirtyRects[0].X, dirtyRects[0].Y, dirtyRects[0].Width, dirtyRects[0].Height);
                OnPaintView(buffer, width, height, isPopup, dirty);
            }
            catch (Exception exception)
            {
                _logger.LogErrorEx($"HandleViewPaint ({WebBrowser.StartUrl}) error (isPopup: {isPopup})", exception);
            }
        }

        public void HandleAcceleratedPaint(CefRectangle[] i_DirtyRects, IntPtr sharedHandle, bool isPopup)
        {
        }

        protected virtual IBrowserViewContainer BrowserViewContainer { get; }

        /// <summary>
        /// Runs once: _init is set only after Init returns. The native window is created first, so
        /// OnNativeWindowCreated overrides can already use Handle.
        /// </summary>
        protected virtual void CreateBrowser()
        {
            if (_init)
                return;

            _dummyHWND = new OSRNativeWindow(this);

            OnNativeWindowCreated();

            // OR-ing with the global flag means this call can switch the option on but never off.
            EnableOptimizedAccelection |= CefGlobalFlags.OptimizeAccelerateRendering;

            // EnableSharedTexture always reads false, so this reduces to shared textures not being
            // globally disabled and ForceOSRAcceleration being set.
            var isSharedTextureAllowed = !CefGlobalSetting.SharedTextureDisabled &&
                                         (EnableSharedTexture || CefGlobalFlags.ForceOSRAcceleration);
            EnableSharedTexture = isSharedTextureAllowed;
            CefWindowInfo windowInfo = CefWindowInfo.Create();

            windowInfo.SetAsWindowless(IntPtr.Zero, true);
            windowInfo.SharedTextureEnabled = isSharedTextureAllowed;
            windowInfo.ExternalBeginFrameEnabled = false;
            // The software compositor is forced only when the web view disables GPU composition
            // and shared textures are not in use.
            windowInfo.ForceSoftwareCompositor = _webView.DisableGPUComposition && !isSharedTextureAllowed;
            windowInfo.RuntimeStyle = CefRuntimeStyle.Alloy;

            // 60 frames per second and a fully transparent background, matching the fixed
            // UseTransparency of true.
            CefBrowserSettings browserSettings = new CefBrowserSettings
            {
                WindowlessFrameRate = 60,
                BackgroundColor = new CefColor(0, 0, 0, 0)
            };

            // A client assigned earlier is kept; CreateCefClient is asked only when none exists.
            if (_webView.Client == null)
            {
                _webView.Client = CreateCefClient();
            }

            _webView.IsBackgroundPage = false;
            _webView.Init(StartUrl, windowInfo, browserSettings);
            _init = true;
        }

        protected virtual void OnNativeWindowCreated()
        {
        }

        /// <summary>
        /// The base implementation does nothing with the buffer; derived classes draw it.
        /// </summary>
        protected virtual bool OnPaintView(IntPtr buffer, int width, int height, bool isPopup, Rectangle dirty)
        {
            return true;
        }

        protected virtual void OnSizeChanged()
        {
            _webView?.Host?.WasResized();
        }

        protected virtual void OnLocationChanged()
        {

        }

        protected virtual void OnVisibilityChanged()
        {
            // CEF takes a hidden flag, so it gets the inverse of IsVisible, while the native
            // window takes the visible flag directly.
            _webView?.WasHidden(!IsVisible);
            _dummyHWND?.SetVisibility(IsVisible);
        }

        protected virtual void OnStartDragging()
        {
        }

        internal void OnWindowMoved(int x, int y)
        {
            // Routed through the properties so the equality checks and change hooks apply to
            // native window callbacks too.
            WindowPosition = new Point(x, y);
        }

        internal void OnWindowSizedChanged(int cx, int yy)
        {
            ControlSize = new Size(cx, yy);
        }

        internal void OnMouseMoveEvent(int x, int y)
        {
            // Modifiers are read from the current keyboard and mouse state at the moment the
            // native event is handled.
            var e = new CefMouseEvent
            {
                X = x,
                Y = y,
                Modifiers = WpfKeyboardHandler.GetMouseModifiers()
            };

            // false tells CEF the mouse has not left the view.
            _webView.Host?.SendMouseMoveEvent(e, false);
            NotifyMouseEvent(MouseEventEventArgs.MouseEventType.MouseMove, new Point(x, y));
        }

        internal void OnWindowFocusChanged(bool focus)
        {
            _webView?.Host?.SetFocus(focus);
        }

        internal void OnKeyboardEvents()
        {
        }

        private MouseTracker _mouseTracker;

        internal void OnMouseClickEvent(int x, int y, MouseButton button, bool isUp)
        {
            var e = new CefMouseEvent
            {
                X = x,
                Y = y,
                Modifiers = WpfKeyboardHandler.GetMouseModifiers()
            };

            // A left-button press inside the draggable region is consumed: dragging starts and CEF
            // never sees the press, LastMouseButtonUp is not updated and no mouse events are
            // raised. The matching release still reaches CEF below.
            if (!isUp && button == MouseButton.Left)
            {
                bool handleAsDragable = DragableRegion?.IsVisible(x, y) ?? false;
                if (handleAsDragable)
                {
                    OnStartDragging();
                    return;
                }
            }

            switch (button)
            {
                case MouseButton.Left:
                    _webView.Host?.SendMouseClickEvent(e, CefMouseButtonType.Left, isUp, 1);
                    break;
                case MouseButton.Middle:
                    _webView.Host?.SendMouseClickEvent(e, CefMouseButtonType.Middle, isUp, 1);
                    break;
                case MouseButton.Right:
                    _webView.Host?.SendMouseClickEvent(e, CefMouseButtonType.Right, isUp, 1);
                    break;
                case MouseButton.XButton1:
                    _webView.Host?.SendMouseClickEvent(e, (CefMouseButtonType)3, isUp, 1);
                    break;
                case MouseButton.XButton2:
                    _webView.Host?.SendMouseClickEvent(e, (CefMouseButtonType)4, isUp, 1);
                    break;
            }

            // Stamped after every click that gets past the drag check, whether down or up, and
            // also for buttons the switch does not forward.
            LastMouseButtonUp = DateTime.Now;

            NotifyMouseEvent(isUp ? MouseEventEventArgs.MouseEventType.MouseUp : MouseEventEventArgs.MouseEventType.MouseDown, new Point(x, y));
        }

        internal void OnMouseWheelEvent(int x, int y, int delta)
        {
            var e = new CefMouseEvent
            {
                X = x,
                Y = y,
                Modifiers = WpfKeyboardHandler.GetMouseModifiers()
            };

            // The delta is sent as vertical scroll; horizontal scroll is always 0.
            _webView.Host?.SendMouseWheelEvent(e, 0, delta);
            NotifyMouseEvent(MouseEventEventArgs.MouseEventType.MouseWheel, new Point(x, y), delta);
        }

        private void NotifyMouseEvent(MouseEventEventArgs.MouseEventType eventType, Point cursor, int delta = 0)
        {
            // The general mouse event is raised before any region handling.
            OnMouseEvent?.Invoke(this, new MouseEventEventArgs(eventType, cursor, delta));

            if (OnMouseRegionEvent != null)
            {
                // Region hit-testing runs only when someone listens for region events and a region
                // has been requested, and the callback fires once for each region the tracker
                // reports.
                _mouseTracker?.OnMouseEvent(eventType, (int)cursor.X, (int)cursor.Y, ScaleFactor, (region, regionEventType) =>
                {
                    OnMouseRegionEvent?.Invoke(this, new MouseRegionEventEventArgs(cursor, regionEventType, region.Rect, region.ID));
                });
            }
        }
    }
}
