/*
 * Connects CEF offscreen paint callbacks to a WPF browser view. Software frames reach OnPaint,
 * which works under the BitmapInfo's BitmapLock: it accumulates the dirty rect, recreates the
 * buffer on resize and copies the pixels. It then posts RenderBitmapUI to the dispatcher, which
 * rebuilds or invalidates the Image source and raises Rendered. Shared-texture frames reach
 * OnAcceleratedPaint, which hands them to D3DImageWarpper instances and hooks
 * CompositionTarget.Rendering to flush their dirty rects each frame; a software render removes
 * those wrappers again. The painter also follows DPI, presentation source and window moves, and
 * defers disposal while an invalidation is running.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Rectangle = System.Drawing.Rectangle;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using Xilium.CefGlue;
using Ixnevia.Cef.Browser.Views.Controls.WPF.RenderBitmap;
using IxneVia.Client.CommonUtils.Logging;
using System.Windows.Controls;


namespace Ixnevia.Cef.Browser.Views.Controls.WPF
{
    public class ViewPainter : IDisposable
    {
        private static ILogger s_Logger = LogHelper.GetLogger(false);

        /// <summary>
        /// Effective DPI scale of the primary screen, read once per process; it is 1 when detection
        /// fails.
        /// </summary>
        private static readonly double _mainScreenDpi;
        public double DPIScaleFactor { get; private set; }
        protected readonly Dispatcher _dispatcher;

        protected Image _image;
        protected Image _popupImage;
        protected WpfBrowserView _browserControl;
        protected bool _disposed = false;
        /// <summary>
        /// Set while RenderBitmapUI invalidates a bitmap; during that time Dispose only marks the
        /// painter disposed, and the render finishes the disposal.
        /// </summary>
        protected bool _invalidating = false;
        protected BitmapInfo _mainBitmapInfo;
        protected BitmapInfo _popupBitmapInfo;
        /// <summary>
        /// Taken only by Dispose; the paint and render paths lock the BitmapInfo's BitmapLock
        /// instead.
        /// </summary>
        protected object _sync = new object();

        private IntPtr _mainSharedHandle = IntPtr.Zero;
        private IntPtr _popupSharedHandle = IntPtr.Zero;
        private D3DImageWarpper _d3dImage;
        private D3DImageWarpper _d3dImagePopup;
        /// <summary>
        /// Whether CompositionTarget_Rendering is attached; it is changed only inside actions run
        /// on the dispatcher.
        /// </summary>
        private bool _d3dImageRenderingEnabled;
        /// <summary>
        /// Becomes true on the first non-empty size; after that the bitmap infos exist and resizes
        /// no longer recreate them.
        /// </summary>
        private bool _browserCreated;

        public IntPtr ShatedHanlde { get { return _mainSharedHandle; } }

        public event EventHandler<RenderingEventArgs> Rendered;

        /// <summary>
        /// Last popup rectangle given to OnSetPopupdateSize, stored even when no popup Image exists
        /// yet.
        /// </summary>
        protected System.Drawing.Rectangle _popUpRectangle;

        static ViewPainter()
        {
            // Falls back to a scale of 1 when the screen query throws, so painting can still
            // start.
            _mainScreenDpi = 1;
            try
            {
                _mainScreenDpi = ScreenInfoHelper.GetEffectiveDpi(System.Windows.Forms.Screen.PrimaryScreen);
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Main screen dpi detection error", ex);
            }
            s_Logger.LogInfo($"main screen dpi scale: {_mainScreenDpi}");
        }

        public static double MainDpiScale => _mainScreenDpi;

        /// <summary>
        /// Bitmap infos are not created here; they wait for the first non-empty SizeChanged.
        /// DisplaySettingsChanged is watched only when the primary screen is scaled above 1.
        /// </summary>
        public ViewPainter(WpfBrowserView view)
        {
            this._browserControl = view;
            this._dispatcher = _browserControl.Dispatcher;
            _browserControl.SizeChanged += OnActualSizeChanged;
            DPIScaleFactor = _mainScreenDpi;
            PresentationSource.AddSourceChangedHandler(_browserControl, PresentationSourceChangedHandler);
            if (DPIScaleFactor > 1)
            {
                SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            }
        }

        private void OnActualSizeChanged(object sender, SizeChangedEventArgs e)
        {
            CreateOffscreenBrowser(e.NewSize);
        }
        private void PresentationSourceChangedHandler(object sender, SourceChangedEventArgs args)
        {
            try
            {
                // TransformToDevice.M11 is the horizontal device scale, for example 1.5 on a
                // 144-dpi monitor; a value different from DPIScaleFactor triggers
                // NotifyDpiChanged.
                if(args.NewSource is HwndSource hwnd)
                {
                    var hwndDpiScaleFactor = GetSourceDpi(hwnd);

                    if(!DPIScaleFactor.Equals(hwndDpiScaleFactor))
                    {
                        _browserControl?.NotifyDpiChanged();
                    }
                    if(hwnd.RootVisual is Window wnd)
                    {
                        // Removing the handler before adding it keeps one subscription even when
                        // the same window is attached again.
                        wnd.LocationChanged -= OnWindowLocationChanged;
                        wnd.LocationChanged += OnWindowLocationChanged;
                    }
                }
                // The previous window stops reporting moves to this painter.
                if(args.OldSource != null)
                {
                    var oldSource = args.OldSource;
                    if(oldSource.RootVisual is Window wnd)
                    {
                        wnd.LocationChanged -= OnWindowLocationChanged;
                    }
                }
            }
            catch(Exception er)
            {
                s_Logger.LogWarningEx("PresentationSourceChangedHandler error", er);
            }
        }
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // The event may arrive off the UI thread, so the view is notified through the
            // dispatcher.
            UiThreadRunAsync(() => { _browserControl?.NotifyDpiChanged(); }, DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Returns 1 when there is no source.
        /// </summary>
        private static double GetSourceDpi(HwndSource source)
        {
            if(source == null)
            {
                return 1.0;
            }
            return source.CompositionTarget.TransformToDevice.M11;
        }
        /// <summary>
        /// Screen position of the control's top-left corner, refreshed on each parent window move.
        /// </summary>
        internal Point browserScreenLocation = new Point();
        private void OnWindowLocationChanged(object sender, EventArgs e)
        {
            if(_browserControl == null)
                return;
            // PointToScreen needs the control to be connected to a presentation source, so moves
            // are ignored while it is detached.
            var source = PresentationSource.FromVisual(_browserControl);
            if(source != null)
            {
                browserScreenLocation = _browserControl.PointToScreen(new Point());
                _browserControl?.OnMoved();
            }
        }

        /// <summary>
        /// The first call with a non-zero size outside design mode creates both bitmap infos and
        /// starts tracking window moves. Any later call only unsubscribes from SizeChanged, so
        /// later resizes are handled by the paint path.
        /// </summary>
        private bool CreateOffscreenBrowser(Size size)
        {
            if(_browserCreated ||
                DesignerProperties.GetIsInDesignMode(_browserControl) ||
                size.IsEmpty ||
                size.Equals(new Size(0, 0)))
            {
                if(_browserCreated)
                {
                    _browserControl.SizeChanged -= OnActualSizeChanged;
                }
                return false;
            }
            CreateOffScreenBitmapInfo();
            _browserCreated = true;
            Window parentWindow = _browserControl.ParentWindow;
            if(parentWindow != null)
            {
                parentWindow.LocationChanged -= OnWindowLocationChanged;
                parentWindow.LocationChanged += OnWindowLocationChanged;
            }
            // Takes the initial screen location at once instead of waiting for the first window
            // move.
            OnWindowLocationChanged(this, EventArgs.Empty);
            return true;
        }

        protected virtual void CreateOffScreenBitmapInfo()
        {
            // Both infos are created with the DPI scale held at this moment.
            _mainBitmapInfo = BitmapFactory.CreateBitmap(isPopup: false, DPIScaleFactor);
            _popupBitmapInfo = BitmapFactory.CreateBitmap(isPopup: true, DPIScaleFactor);
        }

        /// <summary>
        /// Images start hidden and take neither input nor focus; Stretch.None with top-left
        /// alignment shows the bitmap at its own size at the control's origin.
        /// </summary>
        protected static Image CreateImage()
        {
            return new Image()
            {
                IsEnabled = false,
                Focusable = false,
                Stretch = Stretch.None,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Visibility = Visibility.Hidden
            };
        }
        
        /// <summary>
        /// Runs inline when already on the dispatcher thread, and otherwise posts without waiting.
        /// It does nothing when there is no dispatcher or once the dispatcher is shutting down.
        /// </summary>
        protected internal void UiThreadRunAsync(Action action, DispatcherPriority priority = System.Windows.Threading.DispatcherPriority.DataBind)
        {
            if(_dispatcher == null)
                return;
            if(_dispatcher.CheckAccess())
            {
                action.Invoke();
                return;
            }
            if(!_dispatcher.HasShutdownStarted)
            {
                _dispatcher.BeginInvoke(action, priority);
            }
        }
        /// <summary>
        /// Unlike UiThreadRunAsync, this always posts, even from the UI thread, so the action runs
        /// after the current dispatcher work.
        /// </summary>
        protected internal void UiThreadRunQueued(Action action, DispatcherPriority priority = System.Windows.Threading.DispatcherPriority.DataBind)
        {
            if(_dispatcher == null)
                return;
            if(!_dispatcher.HasShutdownStarted)
            {
                _dispatcher.BeginInvoke(action, priority);
            }
        }

        /// <summary>
        /// Blocks the caller until the action has run on the dispatcher; on the UI thread the
        /// action runs inline.
        /// </summary>
        protected internal void UiThreadRunSync(Action action, DispatcherPriority priority = DispatcherPriority.DataBind)
        {
            if(_dispatcher == null)
                return;
            if(_dispatcher.CheckAccess())
            {
                action.Invoke();
                return;
            }
            if(!_dispatcher.HasShutdownStarted)
            {
                 _dispatcher.Invoke(action, priority);
            }
        }

        /// <summary>
        /// Releases under BitmapLock so no paint copies into a buffer while it is being unmapped.
        /// </summary>
        protected virtual void ReleaseBitmapHandlers(BitmapInfo bitmapInfo)
        {
            if(bitmapInfo == null)
                return;
            lock(bitmapInfo.BitmapLock)
            {
                bitmapInfo.ReleaseHandles();
            }
        }

        /// <summary>
        /// Synchronous paint variant: the info points at CEF's buffer only for the duration of one
        /// RenderBitmapUI call.
        /// </summary>
        protected virtual void OnPaintMT(BitmapInfo bitmapInfo, Rect dirtyRect, IntPtr buffer, int width, int height, bool popup)
        {
            lock(bitmapInfo.BitmapLock)
            {
                try
                {
                    if(_disposed)
                    {
                        return;
                    }
                    // Dirty areas accumulate until a render consumes them.
                    bitmapInfo.DirtyRect = Rect.Union(dirtyRect, bitmapInfo.DirtyRect);
                    
                    bool sizeChanged = bitmapInfo.Width != width || bitmapInfo.Height != height;
                    // The condition holds exactly when the size changed. The buffer is then
                    // described anew and the whole frame is marked dirty; for example a 1024x768
                    // frame at 4 bytes per pixel records 3,145,728 bytes.
                    if (sizeChanged && bitmapInfo.BackBufferHandle == IntPtr.Zero || sizeChanged)
                    {
                        int numberOfBytes = width * height * bitmapInfo.BytesPerPixel;
                        bitmapInfo.ClearBitmap();
                        bitmapInfo.Width = width;
                        bitmapInfo.Height = height;
                        bitmapInfo.NumberOfBytes = numberOfBytes;
                        bitmapInfo.DirtyRect = new Rect(0.0, 0.0, width, height);
                    }

                    // The finally clears this again, so the info keeps no pointer to CEF's buffer
                    // after the call.
                    bitmapInfo.BackBufferHandle = buffer;
                    RenderBitmapUI(bitmapInfo);
                    return;
                }
                catch
                {
                    // Any failure drops the frame without logging.
                    return;
                }
                finally
                {
                    bitmapInfo.BackBufferHandle = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Handles a shared GPU texture from CEF. Only the first dirty rectangle is used, so the
        /// array must hold at least one. An existing wrapper gets the handle at once; otherwise the
        /// Image containers and the wrapper are first created synchronously on the UI thread.
        /// </summary>
        internal void OnAcceleratedPaint(CefRectangle[] dirtyRects, IntPtr sharedHandle, bool isPopup)
        {
            var d3dImage = isPopup ? _d3dImagePopup : _d3dImage;
            // While no main wrapper exists, SetEnableD3DImage leaves rendering disabled; enabling
            // is requested again after the wrapper is made.
            SetEnableD3DImage(true);
            Rectangle directRect = new Rectangle(dirtyRects[0].X, dirtyRects[0].Y, dirtyRects[0].Width, dirtyRects[0].Height);
            if(d3dImage == null)
            {
                UiThreadRunSync(() => {
                    if (_browserControl == null)
                        return;
                    D3DImageWarpper d3dWarpper = null;
                    try
                    {
                        CreateWPFImageConteiners();
                        var img = isPopup ? _popupImage : _image;
                        if(img == null)
                            return;
                        // Re-checked on the UI thread because another call may have created the
                        // wrapper since the check above; that wrapper is reused.
                        if(isPopup && _d3dImagePopup != null)
                        {
                            d3dWarpper = _d3dImagePopup;
                            return;
                        }
                        if(!isPopup && _d3dImage != null)
                        {
                            d3dWarpper = _d3dImage;
                            return;
                        }
                        d3dWarpper = new D3DImageWarpper(img, this, DPIScaleFactor);
                        if(isPopup)
                            _d3dImagePopup = d3dWarpper;
                        else
                        {
                            _d3dImage = d3dWarpper;
                            SetEnableD3DImage(true);
                        }
                        // Only newly made wrappers subscribe, so each wrapper has a single
                        // RefreshNeeded handler.
                        d3dWarpper.RefreshNeeded += _d3dImage_RefreshNeeded;
                    }
                    finally
                    {
                        // The finally passes the handle to a reused or a newly made wrapper alike,
                        // including when the early returns above were taken.
                        if (d3dWarpper != null)
                        {
                           d3dWarpper.SetHandle(this, sharedHandle, directRect);
                        }
                    }
                }, DispatcherPriority.DataBind);
            }
            else
            {
                d3dImage.SetHandle(this, sharedHandle, directRect);
            }
        }

        /// <summary>
        /// Forwards a wrapper's refresh request to the view as a repaint.
        /// </summary>
        private void _d3dImage_RefreshNeeded(object sender, EventArgs e)
        {
            if(_browserControl == null)
                return;
            _browserControl.RePaintView();
        }

        /// <summary>
        /// Runs once per WPF frame while D3D rendering is enabled. The result from the main
        /// wrapper's AddDirtyRect is passed on to the popup wrapper's AddDirtyRect.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            lock (this)
            {
                if (_browserControl == null)
                {
                    return;
                }
                try
                {
                    var dirty = false;
                    if (_d3dImage != null)
                    {
                        dirty = _d3dImage.AddDirtyRect(false);
                    }
                    if (_d3dImagePopup != null)
                    {
                        _d3dImagePopup.AddDirtyRect(dirty);
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.LogWarningEx("D3D image render error", ex);
                }
            }
        }
        /// <summary>
        /// Software paint path. It reads only the first dirty rectangle and copies the whole frame
        /// into the info's back buffer under BitmapLock. It then posts the UI render at Render
        /// priority.
        /// </summary>
        internal void OnPaint(CefRectangle[] dirtyRects, IntPtr buffer, int width, int height, bool popup)
        {
            if(_disposed)
            {
                return;
            }
            BitmapInfo bitmapInfo = !popup ? _mainBitmapInfo : _popupBitmapInfo;
            if (bitmapInfo == null)
            {
                return;
            }

            var dirtyRect = new Rect(dirtyRects[0].X, dirtyRects[0].Y, dirtyRects[0].Width, dirtyRects[0].Height);

            lock (bitmapInfo.BitmapLock)
            {
                // Checked again after taking the lock because Dispose may have run while this
                // thread waited.
                if (_disposed)
                {
                    return;
                }

                bitmapInfo.DirtyRect = Rect.Union(bitmapInfo.DirtyRect, dirtyRect);
                
                // A missing buffer or a new size leads to IsInvalid. When that returns true, the
                // old bitmap and handles are dropped and a buffer of width*height*BytesPerPixel
                // bytes is created. The dirty rect is reset to the current one because the
                // accumulated rect belongs to the old size.
                if (bitmapInfo.BackBufferHandle == IntPtr.Zero || bitmapInfo.Width != width || bitmapInfo.Height != height)
                {
                    int numberOfBytes = width * height * bitmapInfo.BytesPerPixel;
                    if(bitmapInfo.IsInvalid(width, height, numberOfBytes))
                    {
                        bitmapInfo.ClearBitmap();
                        ReleaseBitmapHandlers(bitmapInfo);
                        bitmapInfo.CreateBuffer(numberOfBytes);
                    }
                    bitmapInfo.DirtyRect = dirtyRect;
                    bitmapInfo.Width = width;
                    bitmapInfo.Height = height;
                    bitmapInfo.NumberOfBytes = numberOfBytes;
                    bitmapInfo.DirtyRect = dirtyRect;
                }

                // Buffer creation can fail, and then the frame is dropped.
                if (bitmapInfo.BackBufferHandle == IntPtr.Zero)
                {
                    return;
                }

                // Copies the whole frame, not only the dirty part; NumberOfBytes was computed from
                // this frame's width and height.
                Win32API.CopyMemory(bitmapInfo.BackBufferHandle, buffer, bitmapInfo.NumberOfBytes);
                
                // Read under the lock and captured by the posted action, which uses it to detect a
                // resize before rendering; when it is null, the plain render is used.
                var sourceBuffer = bitmapInfo.ViewAccessor?.SafeMemoryMappedViewHandle;

                UiThreadRunAsync(() => {
                    try
                    {
                        //skip  update bitmap when main window minimized
                        if(_browserControl?.ParentWindow?.WindowState == System.Windows.WindowState.Minimized)
                        {
                            // While the window is minimized the dirty rect keeps growing, so the
                            // first render after a restore covers every skipped frame.
                            return;
                        }
                        if(sourceBuffer != null)
                        {
                            RenderBitmapUI(bitmapInfo, width, height, sourceBuffer);
                        }
                        else
                        {
                            RenderBitmapUI(bitmapInfo);
                        }
                    }
                    catch(Exception e)
                    {
                        s_Logger.LogErrorEx("Render error '" + ViewUrl + "'", e);
                    }
                }, DispatcherPriority.Render);
            }
        }
        /// <summary>
        /// Skips a queued frame whose view handle has been closed or whose size no longer matches,
        /// since a later paint has replaced the buffer.
        /// </summary>
        protected void RenderBitmapUI(BitmapInfo bitmapInfo, int width, int height, SafeMemoryMappedViewHandle sourceBuffer)
        {
            if(sourceBuffer == null || _browserControl == null || _disposed)
            {
                return;
            }
            lock (bitmapInfo.BitmapLock)
            {
                if(_disposed || sourceBuffer.IsClosed || sourceBuffer.IsInvalid)
                {
                    return;
                }
                if (bitmapInfo.Width != width || bitmapInfo.Height != height)
                {
                    return;
                }
                RenderBitmapUI(bitmapInfo);
            }
        }

        /// <summary>
        /// Runs on the UI thread. A software render first removes any D3D wrappers. Under
        /// BitmapLock it then recreates the Image source when needed, invalidates the dirty region
        /// and raises Rendered with that region.
        /// </summary>
        protected void RenderBitmapUI(BitmapInfo bitmapInfo, bool force_render = false)
        {
            try
            {
                if (bitmapInfo == null || _browserControl == null || _disposed)
                {
                    return;
                }

                RemoveD3DImage();

                Int32Rect dirtyRect = Int32Rect.Empty;
                
                lock (bitmapInfo.BitmapLock)
                {
                    if (bitmapInfo == null || _browserControl == null || _disposed)
                    {
                        return;
                    }

                    var image = bitmapInfo.IsPopup ? _popupImage : _image;
                        
                    // A new source is created when the info asks for one, for example after
                    // ClearBitmap on a resize, or when the Image has none; the old source is
                    // released first.
                    if (image != null && (bitmapInfo.CreateNewBitmap || image.Source == null))
                    {
                        ReleaseImage(image);
                        try
                        {
                            image.Source = bitmapInfo.CreateBitmap();
                        }
                        catch(Exception er)
                        {
                            s_Logger.LogCriticalEx("RenderBitmapUI error [" + ViewUrl + "]", er);
                        }
                    }

                    try
                    {
                        try
                        {
                            // A Dispose call made during this window only sets _disposed, and the
                            // finally below then completes the disposal.
                            _invalidating = true;
                            dirtyRect = bitmapInfo.Invalidate();

                            // Logs once, when the info's failure count equals exactly 10.
                            if (bitmapInfo.InvalidationsFailures == 10)
                            {
                                s_Logger.LogWarning($"too many bitmap invalidation skipped error [{ViewUrl}]: {bitmapInfo.DirtyRect}");
                            }
                        }
                        catch(Exception er)
                        {
                            s_Logger.LogErrorEx($"invalidate bitmap error [{ViewUrl}] : {bitmapInfo.DirtyRect}", er);
                        }
                    }
                    finally
                    {
                        _invalidating = false;
                        if(_disposed)
                            DoDispose();
                    }
                    if(!_disposed)
                    {
                        // Raised even when dirtyRect is empty, and while the lock is still held.
                        OnRendered(this, bitmapInfo, dirtyRect);
                    }
                }
            }
            catch(Exception er)
            {
                s_Logger.LogWarningEx("Render view error '" + ViewUrl + "'", er);
            }
        }

        /// <summary>
        /// Detaches the source and runs a collection of generations 0 and 1, so the released
        /// bitmap's memory can be reclaimed without waiting.
        /// </summary>
        private static void ReleaseImage(Image img)
        {
            if (img == null || img.Source == null)
            {
                return;
            }
            try
            {
                img.Source = null;
                GC.Collect(1);
            }
            catch (Exception E)
            {
                s_Logger.LogErrorEx("GC.Collect image error", E);
            }
        }

        protected virtual void OnRendered(object sender, BitmapInfo bitmapInfo, Int32Rect directRect)
        {
            Rendered?.Invoke(sender, new RenderingEventArgs(bitmapInfo, directRect));
        }

        /// <summary>
        /// Rounds the arranged size to whole units and gives that size to the main Image; 300.6
        /// becomes 301 and 300.4 becomes 300. The popup is arranged in OnSetPopupdateSize. Bounds
        /// are returned unchanged when no Image exists.
        /// </summary>
        internal Size ArrangeOverride(Size bounds)
        {
            if(_image != null)
            {
                bounds.Width = (int)(bounds.Width + 0.5f);
                bounds.Height = (int)(bounds.Height + 0.5f);
                _image.Width = bounds.Width;
                _image.Height = bounds.Height;
                _image.Arrange(new Rect(0.0, 0.0, (int)bounds.Width, (int)bounds.Height));
            }
            return bounds;
        }

        /// <summary>
        /// Keeps the popup inside the control. Negative origins go to 0, and a popup that overflows
        /// is shifted back left or up. If it is larger than the control, its origin goes to 0. For
        /// example, with a control 800 wide, X=700 and Width=200 gives X=600, while Width=900 gives
        /// -100 and then 0.
        /// </summary>
        protected Rectangle NormalizePopupTect(CefRectangle i_PopupRectangle)
        {
            var r = new System.Drawing.Rectangle(
                Math.Max(0, i_PopupRectangle.X),
                Math.Max(0, i_PopupRectangle.Y),
                i_PopupRectangle.Width,
                i_PopupRectangle.Height);
            double controlWidth = _browserControl.ActualWidth;
            double controlHeight = _browserControl.ActualHeight;
            if (r.X + r.Width > controlWidth)
            {
                r.X = (int)Math.Floor(controlWidth) - r.Width;
            }
            if (r.Y + r.Height > controlHeight)
            {
                r.Y = (int)Math.Floor(controlHeight) - r.Height;
            }
            if (r.X < 0)
            {
                r.X = 0;
            }
            if (r.Y < 0)
            {
                r.Y = 0;
            }
            return r;
        }

        /// <summary>
        /// Blocks the caller until the popup is resized on the UI thread; errors are ignored.
        /// </summary>
        public void SetPopupSize(CefRectangle i_PopupRectangle)
        {
            UiThreadRunSync(() => {
                try
                {
                    OnSetPopupdateSize(i_PopupRectangle);
                }
                catch { }
            }, DispatcherPriority.Render);
        }

        /// <summary>
        /// Tag holds the popup's size at origin 0,0, and Arrange places the popup at its own
        /// position within the control.
        /// </summary>
        protected virtual void OnSetPopupdateSize(CefRectangle popupRect)
        {
            _popUpRectangle = new System.Drawing.Rectangle(popupRect.X, popupRect.Y, popupRect.Width, popupRect.Height);

            if (_popupImage == null)
            {
                return;
            }

            _popupImage.Tag = new Int32Rect(0, 0, popupRect.Width, popupRect.Height);
            _popupImage.Height = popupRect.Height;
            _popupImage.Width = popupRect.Width;
            _popupImage.Arrange(new Rect(
                popupRect.X,
                popupRect.Y,
                popupRect.Width,
                popupRect.Height));
        }

        public virtual void CreateImages()
        {
            CreateWPFImageConteiners();
        }

        /// <summary>
        /// Creates both Images only once. The popup sits at z-index 1 above the main image and
        /// stays hidden until SetPopupVisibility shows it.
        /// </summary>
        protected void CreateWPFImageConteiners()
        {
            if (_image != null)
            {
                return;
            }
            _image = CreateImage();
            _popupImage = CreateImage();
            _image.Visibility = System.Windows.Visibility.Visible;
            _popupImage.Visibility = System.Windows.Visibility.Hidden;
            _browserControl.Children.Add(_image);
            Panel.SetZIndex(_image, 0);
            _browserControl.Children.Add(_popupImage);
            Panel.SetZIndex(_popupImage, 1);
        }
        internal bool OnRender(DrawingContext dc)
        {
            return OnRenderDC(dc);
        }

        /// <summary>
        /// By default nothing is drawn and false is returned; subclasses can override this to draw
        /// into the view's DrawingContext.
        /// </summary>
        protected virtual bool OnRenderDC(DrawingContext dc)
        {
            return false;
        }


        /// <summary>
        /// Errors are ignored. At scales other than 1 the whole view is also invalidated.
        /// </summary>
        public void SetPopupVisibility(bool visible)
        {
            UiThreadRunAsync(() => {
                try
                {
                    _popupImage.Visibility = visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
                    if(DPIScaleFactor != 1)
                    {
                        _browserControl?.InvalidateVisual();
                    }
                }
                catch { }
            }, DispatcherPriority.Render);
        }
        public System.Drawing.Rectangle PopupRect { get { return _popUpRectangle; } }

        public BitmapInfo MainBitmapInfo { get { return _mainBitmapInfo; } }

        /// <summary>
        /// The state is checked again inside the posted action because several calls can be queued
        /// before one runs. Enabling without a main wrapper leaves the flag false, so a later call
        /// can retry.
        /// </summary>
        public void SetEnableD3DImage(bool enable)
        {
            if(_d3dImageRenderingEnabled == enable || _browserControl == null)
                return;

            UiThreadRunAsync(() =>
            {
                if(_d3dImageRenderingEnabled == enable || _browserControl == null)
                    return;
                if(enable)
                {
                    if(_d3dImage == null)
                        return;
                    // Removing the handler first keeps a single subscription.
                    CompositionTarget.Rendering -= CompositionTarget_Rendering;
                    CompositionTarget.Rendering += CompositionTarget_Rendering;
                }
                else
                {
                    CompositionTarget.Rendering -= CompositionTarget_Rendering;
                }
                _d3dImageRenderingEnabled = enable;
            }, DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Switches from GPU to bitmap rendering: it stops the per-frame hook and disposes both
        /// wrappers, so the next accelerated paint creates new ones.
        /// </summary>
        private void RemoveD3DImage()
        {
            SetEnableD3DImage(false);
            if(_d3dImage != null)
            {
                _d3dImage.Dispose();
                _d3dImage = null;
            }
            if(_d3dImagePopup != null)
            {
                _d3dImagePopup.Dispose();
                _d3dImagePopup = null;
            }
        }

        /// <summary>
        /// Empty when the view or its browser is gone, so log messages can still be built during
        /// and after disposal.
        /// </summary>
        protected string ViewUrl => _browserControl?.WebBrowser?.MainFrameUrl ?? String.Empty;

        /// <summary>
        /// Marks the painter disposed. If a render is invalidating, RenderBitmapUI's finally
        /// completes the work; otherwise DoDispose is queued. The control reference is cleared only
        /// later in DoDispose, so calls before then queue DoDispose again, and its action returns
        /// once the control is null.
        /// </summary>
        public void Dispose()
        {
            lock (_sync)
            {
                if (_browserControl == null)
                {
                    return;
                }
                _disposed = true;
                if (_invalidating)
                {
                    return;
                }
                DoDispose();
            }
        }

        /// <summary>
        /// Runs on the UI thread because it detaches WPF and window handlers and disposes D3D
        /// wrappers. Handlers are removed before the bitmap handles are released. References and
        /// Rendered subscribers are cleared last, so later callbacks find no control and return.
        /// </summary>
        protected void DoDispose()
        {
            UiThreadRunAsync(() => {
                try
                {
                    if(_browserControl == null)
                        return;
                    RemoveD3DImage();
                    SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
                    if(_browserControl.ParentWindow != null)
                    {
                        _browserControl.ParentWindow.LocationChanged -= OnWindowLocationChanged;
                    }
                    _browserControl.SizeChanged -= OnActualSizeChanged;
                    PresentationSource.RemoveSourceChangedHandler(_browserControl, PresentationSourceChangedHandler);

                    ReleaseBitmapHandlers(_popupBitmapInfo);
                    ReleaseBitmapHandlers(_mainBitmapInfo);

                    _popupBitmapInfo = null;
                    _mainBitmapInfo = null;
                    _browserControl = null;

                    Rendered = null;
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx("async dispose '" + ViewUrl + "' view painter", ex);
                }
            }, DispatcherPriority.Render);
        }
    }
}
