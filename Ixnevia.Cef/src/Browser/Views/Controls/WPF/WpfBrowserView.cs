using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using IxneVia.BL.Interfaces.Web;
using IxneVia.Client.CommonUtils.Interfaces;
using IxneVia.Client.CommonUtils.Logging;
using Xilium.CefGlue;
using Screen = System.Windows.Forms.Screen;

namespace Ixnevia.Cef.Browser.Views.Controls.WPF
{
    /// <summary>
    /// A WPF element that shows an off-screen browser: the browser paints into the view painter's
    /// images, and the element's mouse, keyboard and focus input goes to the browser host.
    /// </summary>
    public abstract class WpfBrowserView : Grid, IWebBrowserControl, IOSRBrowserControl, ISupportsBrowserDevtools
    {
        protected static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        protected readonly WebBrowser _webView;
        protected ViewPainter _viewPainter;
        private MouseTracker _mouseTracker;
        private System.Drawing.Region _dragableRegion;
        private bool _browserCreated;
        private bool _disposed;

        protected WpfBrowserView()
        {
            _webView = new WebBrowser(this);
            Focusable = true;
            Loaded += OnViewLoaded;
        }

        protected abstract IWebBrowser CreatePopupWindow(string url, CefPopupFeatures popupFeatures);

        protected abstract CefClient CreateCefClient(IWebBrowser origin = null);

        protected virtual ViewPainter CreateViewPainter()
        {
            return new ViewPainter(this);
        }

        #region Properties

        public IWebBrowser WebBrowser => _webView;

        public Window ParentWindow => Window.GetWindow(this);

        public IBrowserViewContainer Container => ParentWindow as IBrowserViewContainer;

        public int RendererProcessId { get; set; }

        public string StartUrl { get; set; }

        public virtual string CurrentUrl { get; set; }

        public virtual double ScaleFactor => _viewPainter?.DPIScaleFactor ?? ViewPainter.MainDpiScale;

        public string DisplayName { get; set; }

        public bool UseTransparency { get; set; } = true;

        public bool FullScreenMode { get; set; }

        public bool InGameOnly { get; set; }

        public bool IsDesktopOnly { get; set; }

        public bool EnableSharedTexture { get; set; }

        public Size ControlSize => new Size(ActualWidth, ActualHeight);

        public DateTime LastMouseButtonUp { get; private set; }

        public bool IsLoading => _webView?.IsLoading ?? false;

        public bool IsOldStyleDevTools { get; set; }

        public bool DevToolsAsWindow { get; set; }

        public bool DisableBlur { get; set; }

        public bool CaptureMouseOnMouseDown { get; set; }

        public string FullDevToolsUrl { get; protected set; }

        public System.Drawing.Region DragableRegion
        {
            get => _dragableRegion;
            set
            {
                if (value == _dragableRegion)
                    return;
                var old = _dragableRegion;
                _dragableRegion = value?.Clone();
                old?.Dispose();
            }
        }

        public bool EnableDirectRendering { get; set; }

        public bool EnableOptimizedAccelection { get; set; }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<MouseEventEventArgs> OnMouseEvent;
        public event EventHandler<MouseRegionEventEventArgs> OnMouseRegionEvent;
        public event EventHandler<DragableAreaClickEventArgs> DragableAreaMouseDown;
        public event EventHandler<OSRRenderEventArgs> OSRRender;

        protected void FirePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Browser creation

        private void OnViewLoaded(object sender, RoutedEventArgs e)
        {
            if (_browserCreated || _disposed || DesignerProperties.GetIsInDesignMode(this))
                return;

            _viewPainter = _viewPainter ?? CreateViewPainter();
            _viewPainter?.CreateImages();
            CreateBrowser();
            _browserCreated = true;
        }

        protected virtual void CreateBrowser()
        {
            var sharedTextureEnabled = EnableSharedTexture && !CefGlobalSetting.SharedTextureDisabled;
            var parent = ParentWindow;
            var parentHandle = parent != null ? new WindowInteropHelper(parent).Handle : IntPtr.Zero;

            CefWindowInfo windowInfo = CefWindowInfo.Create();
            windowInfo.SetAsWindowless(parentHandle, UseTransparency);
            windowInfo.SharedTextureEnabled = sharedTextureEnabled;
            windowInfo.ExternalBeginFrameEnabled = false;
            windowInfo.ForceSoftwareCompositor = _webView.DisableGPUComposition && !sharedTextureEnabled;

            CefBrowserSettings settings = new CefBrowserSettings
            {
                WindowlessFrameRate = _webView.ShouldUse60Fps ? 60 : 30,
                BackgroundColor = new CefColor(0, 0, 0, 0)
            };

            if (_webView.Client == null)
            {
                _webView.Client = CreateCefClient();
            }

            _webView.Init(StartUrl, windowInfo, settings);
        }

        public void InvalidateCefClient(IWebBrowser origin = null)
        {
            if (_webView == null)
                return;

            _webView.Client = CreateCefClient(origin);
        }

        public virtual void OnBrowserViewCreated()
        {
            _webView?.WasHidden(!IsVisible);
        }

        #endregion

        #region Painting

        public void HandleViewPaint(CefRectangle[] i_DirtyRects, IntPtr i_Buffer, int i_Width, int i_Height, bool isPopup)
        {
            OSRRender?.Invoke(this, new OSRRenderEventArgs(false));
            _viewPainter?.OnPaint(i_DirtyRects, i_Buffer, i_Width, i_Height, isPopup);
        }

        public void HandleAcceleratedPaint(CefRectangle[] i_DirtyRects, IntPtr sharedHandle, bool isPopup)
        {
            OSRRender?.Invoke(this, new OSRRenderEventArgs(true));
            _viewPainter?.OnAcceleratedPaint(i_DirtyRects, sharedHandle, isPopup);
        }

        public void SetPopupSize(CefRectangle rect)
        {
            _viewPainter?.SetPopupSize(rect);
        }

        public void SetPopupVisibility(bool visible)
        {
            _viewPainter?.SetPopupVisibility(visible);
        }

        /// <summary>Asks the browser for a full new frame.</summary>
        public void RePaintView()
        {
            _webView?.Host?.Invalidate(CefPaintElementType.View);
        }

        public void NotifyDpiChanged()
        {
            _webView?.Host?.NotifyScreenInfoChanged();
            _webView?.Host?.WasResized();
        }

        public void OnMoved()
        {
            _webView?.Host?.NotifyMoveOrResizeStarted();
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            var size = base.ArrangeOverride(arrangeSize);
            return _viewPainter?.ArrangeOverride(size) ?? size;
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (_viewPainter?.OnRender(dc) != true)
            {
                base.OnRender(dc);
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            _webView?.Host?.WasResized();
        }

        #endregion

        #region Screen

        public virtual Screen GetScreen()
        {
            var parent = ParentWindow;
            return parent != null ? Screen.FromHandle(new WindowInteropHelper(parent).Handle) : Screen.PrimaryScreen;
        }

        public void GetScreenPoint(int viewX, int viewY, ref int screenX, ref int screenY)
        {
            var location = _viewPainter?.browserScreenLocation ?? new Point();
            screenX = (int)(location.X + viewX * ScaleFactor);
            screenY = (int)(location.Y + viewY * ScaleFactor);
        }

        public bool GetScreenRect(ref int x, ref int y, ref int width, ref int height)
        {
            var location = _viewPainter?.browserScreenLocation ?? new Point();
            x = (int)location.X;
            y = (int)location.Y;
            width = (int)(ActualWidth * ScaleFactor);
            height = (int)(ActualHeight * ScaleFactor);
            return width > 0 && height > 0;
        }

        public object GetParent()
        {
            return Parent;
        }

        public virtual Dictionary<string, object> GetWebBrowserExtraInfo()
        {
            return null;
        }

        public void ExitFullScreenMode()
        {
            FullScreenMode = false;
        }

        #endregion

        #region Input

        public virtual bool SetCursor(IntPtr cursorHandle, bool isCustom)
        {
            Dispatcher?.BeginInvoke(new Action(() => Win32API.SetCursor(cursorHandle)));
            return true;
        }

        public bool OnPreKeyEvent(CefKeyEvent keyEvent)
        {
            return false;
        }

        public void OnTooltip(string text)
        {
            Dispatcher?.BeginInvoke(new Action(() => ToolTip = string.IsNullOrEmpty(text) ? null : text));
        }

        public void RequestFocus()
        {
            Dispatcher?.BeginInvoke(new Action(() => Focus()));
        }

        public void SimulateMouseClick(Point position)
        {
            var e = new CefMouseEvent((int)position.X, (int)position.Y, CefEventFlags.None);
            _webView?.Host?.SendMouseClickEvent(e, CefMouseButtonType.Left, false, 1);
            _webView?.Host?.SendMouseClickEvent(e, CefMouseButtonType.Left, true, 1);
        }

        public bool RequestMouseRegionEvents(Rect rect, string id, MouseEventEventArgs.MouseEventType? types = null, bool overrideExisting = true)
        {
            _mouseTracker = _mouseTracker ?? new MouseTracker();
            return _mouseTracker.RequestMouseRegionEvents(rect, id, types, overrideExisting);
        }

        public bool RemoveRequestMouseRegionEvents(Rect rect, string id)
        {
            return _mouseTracker?.RemoveRequestMouseRegionEvents(rect, id) ?? false;
        }

        private CefMouseEvent ToCefMouseEvent(MouseEventArgs e)
        {
            var position = e.GetPosition(this);
            return new CefMouseEvent((int)position.X, (int)position.Y, WpfKeyboardHandler.GetMouseModifiers());
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var cefEvent = ToCefMouseEvent(e);
            _webView?.Host?.SendMouseMoveEvent(cefEvent, false);
            NotifyMouseEvent(MouseEventEventArgs.MouseEventType.MouseMove, e.GetPosition(this));
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            _webView?.Host?.SendMouseMoveEvent(ToCefMouseEvent(e), true);
            NotifyMouseEvent(MouseEventEventArgs.MouseEventType.MouseLeave, e.GetPosition(this));
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            var position = e.GetPosition(this);
            if (e.ChangedButton == MouseButton.Left && (DragableRegion?.IsVisible((float)position.X, (float)position.Y) ?? false))
            {
                var args = new DragableAreaClickEventArgs();
                DragableAreaMouseDown?.Invoke(this, args);
                if (args.Handled)
                    return;
            }

            Focus();
            if (CaptureMouseOnMouseDown)
                CaptureMouse();
            SendMouseClick(e, false);
            NotifyMouseEvent(MouseEventEventArgs.MouseEventType.MouseDown, position);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (IsMouseCaptured)
                ReleaseMouseCapture();
            SendMouseClick(e, true);
            LastMouseButtonUp = DateTime.Now;
            NotifyMouseEvent(MouseEventEventArgs.MouseEventType.MouseUp, e.GetPosition(this));
        }

        private void SendMouseClick(MouseButtonEventArgs e, bool isUp)
        {
            CefMouseButtonType button;
            switch (e.ChangedButton)
            {
                case MouseButton.Left: button = CefMouseButtonType.Left; break;
                case MouseButton.Middle: button = CefMouseButtonType.Middle; break;
                case MouseButton.Right: button = CefMouseButtonType.Right; break;
                default: return;
            }
            _webView?.Host?.SendMouseClickEvent(ToCefMouseEvent(e), button, isUp, e.ClickCount);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            _webView?.Host?.SendMouseWheelEvent(ToCefMouseEvent(e), 0, e.Delta);
            NotifyMouseEvent(MouseEventEventArgs.MouseEventType.MouseWheel, e.GetPosition(this), e.Delta);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            var host = _webView?.Host;
            if (host != null)
            {
                WpfKeyboardHandler.HandleKeyPress(host, e, isDown: true);
                e.Handled = true;
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            var host = _webView?.Host;
            if (host != null)
            {
                WpfKeyboardHandler.HandleKeyPress(host, e);
                e.Handled = true;
            }
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            var host = _webView?.Host;
            if (host != null)
            {
                WpfKeyboardHandler.HandleTextInput(host, e);
                e.Handled = true;
            }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            _webView?.Host?.SetFocus(true);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            _webView?.Host?.SetFocus(false);
        }

        private void NotifyMouseEvent(MouseEventEventArgs.MouseEventType eventType, Point cursor, int delta = 0)
        {
            OnMouseEvent?.Invoke(this, new MouseEventEventArgs(eventType, cursor, delta));
            if (OnMouseRegionEvent != null)
            {
                _mouseTracker?.OnMouseEvent(eventType, (int)cursor.X, (int)cursor.Y, ScaleFactor, (region, regionEventType) =>
                {
                    OnMouseRegionEvent?.Invoke(this, new MouseRegionEventEventArgs(cursor, regionEventType, region.Rect, region.ID));
                });
            }
        }

        #endregion

        #region Windows

        public virtual IWebBrowser OpenPopup(string url, CefWindowInfo windowInfo, CefPopupFeatures popupFeatures)
        {
            IWebBrowser popupView = null;
            Dispatcher?.Invoke(() =>
            {
                try
                {
                    popupView = CreatePopupWindow(url, popupFeatures);
                    windowInfo?.SetAsWindowless(IntPtr.Zero, popupView?.Control?.UseTransparency ?? true);
                }
                catch (Exception e)
                {
                    s_Logger.LogErrorEx($"open popup '{url}' error", e);
                }
            });
            return popupView;
        }

        public void ShowDevtools(CefBrowserHost origin, IntPtr windowHandle)
        {
            if (origin == null)
                return;
            var windowInfo = CefWindowInfo.Create();
            windowInfo.SetAsPopup(windowHandle, "DevTools");
            origin.ShowDevTools(windowInfo, new DevToolsWebClient(), new CefBrowserSettings(), new CefPoint(0, 0));
        }

        public void OpenDevToolsWindow(string inspectUrl, bool asWindow, bool oldStyle)
        {
            DevToolsAsWindow = asWindow;
            IsOldStyleDevTools = oldStyle;
            _webView?.OpenDefaultDevTools();
        }

        public bool RenderProcessTerminated(bool crashed, ProcessTerminationStatus? reason = null)
        {
            return false;
        }

        public virtual void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            _disposed = true;

            Loaded -= OnViewLoaded;
            _viewPainter?.Dispose();
            _viewPainter = null;
            _webView?.Dispose();
            DragableRegion = null;
            OnMouseEvent = null;
            OnMouseRegionEvent = null;
            DragableAreaMouseDown = null;
            OSRRender = null;
        }

        #endregion
    }
}
