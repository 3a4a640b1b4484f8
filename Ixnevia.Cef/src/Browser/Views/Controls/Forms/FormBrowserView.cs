/*
 * A WinForms host window for a browser control that handles its own window frame and sizing
 * through window messages. With wParam 1, WM_NCCALCSIZE returns zero without calling the base
 * handler, so the whole window rectangle becomes client area. Resize borders come from custom
 * hit-testing, and WM_GETMINMAXINFO limits maximize and tracking sizes to the current monitor.
 * Window-state transitions go through UpdateStateChanged, which raises StateChanged and tells the
 * first child control, when it is a BrowserViewControl, that it was hidden or restored. Monitor
 * changes go through UpdateWindowScreen, which stays silent until Init has run. DPI changes
 * rescale the window and update DpiScale.
 */
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Drawing = System.Drawing;

namespace Ixnevia.Cef.Browser.Views.Controls.Forms
{
    public class FormBrowserView : Form
    {

        protected static readonly ILogger s_Logger = LogHelper.GetLogger();
        private const int kAutoHideTaskbarThicknessPx = 1;

        /// <summary>
        /// Win32 window-style, class-style and message identifiers used by CreateParams and
        /// WndProc.
        /// </summary>
        private const int WS_VISIBLE = 0x10000000;
        private const int WS_THICKFRAME = 0x00040000;
        private const int CS_DBLCLKS = 0x0008;
        private const int WM_WINDOWPOSCHANGED = 0x0047;
        private const int WM_DISPLAYCHANGE = 0x007E;
        private const int WM_NCACTIVATE = 0x0086;
        private const uint MONITOR_DEFAULTTONULL = 0;

        /// <summary>
        /// Reading this property changes state. After a minimize sets the counter to 2, the first
        /// read returns true and leaves 1, the second returns true and leaves 0, and every later
        /// read returns false.
        /// </summary>
        internal bool IgnoreResize
        {
            get
            {
                if (_skip_child_resize == 0)
                    return false;
                return _skip_child_resize-- > 0;
            }
        }
        public virtual bool IsAutoDpiSizingDisabled { get; set; }
        public virtual bool AutoDPIZooming { get; set; }
        /// <summary>
        /// Ratio of the monitor DPI to 96; starts at 1.0 and is updated by OnDpiChanged.
        /// </summary>
        public double DpiScale { get; protected set; }

        public bool IsResizeable { get; set; }
        /// <summary>
        /// Backing fields for the MinimumSize and MaximumSize overrides; the base Form never
        /// receives these values. They are in unscaled units and are multiplied by DpiScale in
        /// WmGetMinMaxInfo, and a zero maximum means no limit beyond the target bounds.
        /// </summary>
        private Size _minimumSize = new Size(0, 0);
        private Size _maximumSize = new Size(0, 0);

        /// <summary>
        /// _prevState is the state before the most recent transition and _lastState the state after
        /// it; UpdateStateChanged uses them to spot real transitions.
        /// </summary>
        protected FormWindowState _prevState;
        protected FormWindowState _lastState;
        protected bool _dragging;
        protected ScreenInfoHelper _screenInfo = new ScreenInfoHelper();
        /// <summary>
        /// Cached monitor working area, refreshed when the window is shown, on Maximize and on
        /// every WM_GETMINMAXINFO.
        /// </summary>
        private Drawing.Rectangle _workarea;
        /// <summary>
        /// Re-entrancy guard: while set, WM_DPICHANGED messages caused by this class's own
        /// SetWindowPos calls are ignored.
        /// </summary>
        private bool _autoUpdatingSizeDpi;
        private bool _initlized_;
        private readonly PreserveFormSizePatch _preserveFormSizePatch;
        /// <summary>
        /// Passed to OnWindowMoved on the first transition out of Minimized, then cleared.
        /// </summary>
        protected bool _refreshAfterRestoreFromMinimized;
        protected bool _isFullscreen;
        protected bool _loaded;
        protected int _skip_child_resize;
        /// <summary>
        /// True only while the base handler processes an SC_RESTORE system command.
        /// </summary>
        protected bool _restoring;

        /// <summary>
        /// Created in Init, so it stays null until Init runs.
        /// </summary>
        private CooldownCommand _monitorPropertyChangedCoolDown;
        private IContainer components;

        public event EventHandler StateChanged;
        public event EventHandler<MonitorPropertyChangedEventsArgs> MonitorPropertyChanged;
        public event EventHandler<DPIChangedEventArgs> DPIChanged;

        /// <summary>
        /// The base MinimumSize and MaximumSize are captured after InitializeComponent. Padding is
        /// zeroed because WM_NCHITTEST measures the window as Width and Height minus Padding.
        /// </summary>
        public FormBrowserView()
        {
            this.InitializeComponent();

            _preserveFormSizePatch = new PreserveFormSizePatch(this);

            _prevState = _lastState = WindowState;

            Padding = new Padding(0);
            _minimumSize = base.MinimumSize;
            _maximumSize = base.MaximumSize;

            IsResizeable = true;
            DpiScale = 1.0;
        }

        /// <summary>
        /// Must run before any monitor notification can be raised, because UpdateWindowScreen
        /// returns early while _initlized_ is false.
        /// </summary>
        protected virtual void Init()
        {
            _initlized_ = true;
            _monitorPropertyChangedCoolDown = new CooldownCommand(60, 10, $"MonitorPropertyChanged - {Name}");
            UpdateWindowScreen();
        }

        public void Minimize()
        {
            if (WindowState == FormWindowState.Minimized)
            {
                return;
            }

            // When the window is visible, the transition is picked up by OnClientSizeChanged.
            WindowState = FormWindowState.Minimized;
            if (!Visible)
            {
                // to make sure state changed even if not visible.
                UpdateStateChanged();
            }

        }
        /// <summary>
        /// Returns to Maximized when the window was minimized from Maximized: that sequence leaves
        /// _prevState Maximized while the window is Minimized. A hidden window that is not Normal
        /// goes to Normal, and a hidden Normal window is left alone.
        /// </summary>
        public void Restore()
        {
            if (Visible)
            {
                // restore from maximized is not send.
                FormWindowState restoreTo = FormWindowState.Normal;
                if (_prevState == FormWindowState.Maximized && WindowState == FormWindowState.Minimized)
                {
                    restoreTo = FormWindowState.Maximized;
                }
                WindowState = restoreTo;
                UpdateStateChanged();
            }
            else if (WindowState != FormWindowState.Normal)
            {
                WindowState = FormWindowState.Normal;
                UpdateStateChanged();
            }
        }
        public void Maximize()
        {
            // Refreshes the working area before maximizing so that the WM_GETMINMAXINFO handling
            // starts from the current monitor.
            _workarea = Screen.GetWorkingArea(this);
            WindowState = FormWindowState.Maximized;
        }
        /// <summary>
        /// Releases mouse capture and posts WM_NCLBUTTONDOWN with the given hit-test code, so the
        /// system starts its own move or resize loop as if that border had been pressed.
        /// </summary>
        public void ResizeWindow(int NCHandles)
        {
            Win32API.ReleaseCapture();
            Win32API.PostMessage(Handle, Win32API.WM_NCLBUTTONDOWN, (IntPtr)NCHandles, 0);
        }
        /// <summary>
        /// Only stores the value; it takes effect on the next WM_GETMINMAXINFO, scaled by DpiScale.
        /// </summary>
        public void SetMinSize(int width, int height)
        {
            _minimumSize = new Size(width, height);
        }
        public Screen GetScreen()
        {
            return _screenInfo.Monitor;
        }

        #region form overrides

        public override Size MinimumSize { get => _minimumSize; set => _minimumSize = value; }
        public override Size MaximumSize { get => _maximumSize; set => _maximumSize = value; }

        /// <summary>
        /// Clears WS_VISIBLE so the window is created hidden, removes the thick frame when
        /// IsResizeable is false and adds CS_DBLCLKS so the window receives double-click messages.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                var createParams = base.CreateParams;
                createParams.Style &= ~WS_VISIBLE;
                createParams.Style = GetFixedWindowStylesForNoResize(createParams.Style);
                createParams.ClassStyle |= CS_DBLCLKS;
                return createParams;
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The border style follows IsResizeable as it stands at load time; later changes to
            // the property do not alter it.
            if (!IsResizeable)
            {
                FormBorderStyle = FormBorderStyle.FixedSingle;
                MaximizeBox = false;
            }
            else
            {
                FormBorderStyle = FormBorderStyle.Sizable;
            }

            Utils.DwmSetWindowFrame(Handle);
        }

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case Win32API.WM_NCCALCSIZE:
                    {
                        // wParam 1 means lParam points to NCCALCSIZE_PARAMS. When the window is
                        // maximized and not fullscreen, the proposed client rectangle is replaced
                        // with the monitor work area.
                        if (m.WParam.ToInt32() == 1)
                        {
                            AdjustMaxClientRect(ref m);
                            m.Result = IntPtr.Zero;
                            return;
                        }
                    }
                    break;
                case WM_WINDOWPOSCHANGED:
                    {
                        // The base handler runs first so that WinForms bounds are up to date
                        // before the patch is notified.
                        base.WndProc(ref m);
                        _preserveFormSizePatch?.SizeChanged();
                        return;
                    }
                case Win32API.WM_SYSCOMMAND:
                    {
                        if (m.WParam.ToInt32() == Win32API.SC_RESTORE)
                        {
                            _restoring = true;
                            base.WndProc(ref m);
                            _restoring = false;
                            return;
                        }
                    }
                    break;
                case WM_NCACTIVATE:
                    {
                        // With DWM composition off, returning 1 without the base handler skips
                        // default non-client painting on activation changes.
                        if (!Utils.IsDwmCompositionEnabled())
                        {
                            m.Result = new IntPtr(1);
                            return;
                        }
                    }
                    break;
                case Win32API.WM_NCHITTEST:
                    {
                        // Edges are resizable only when the window is not maximized. The border
                        // thickness is ceil(DpiScale) * 2, so a scale of 1.5 gives 4 pixels. For
                        // HTCLIENT the message falls through to the default handling.
                        if (IsResizeable && WindowState != FormWindowState.Maximized)
                        {
                            Win32API.WindowNCHandles nchandles = Utils.GetBorder(m.HWnd, m.WParam, m.LParam, Width - Padding.Horizontal, Height - Padding.Vertical, (int)(Math.Ceiling(DpiScale)) * 2, 8);
                            if (nchandles != Win32API.WindowNCHandles.HTCLIENT)
                            {
                                m.Result = new IntPtr((int)nchandles);
                                return;
                            }
                        }
                    }
                    break;
                case Win32API.WM_GETMINMAXINFO:
                    {
                        // We don't want to override the system message if this off
                        if (WmGetMinMaxInfo(m.HWnd, m.LParam))
                        {
                            m.Result = IntPtr.Zero;
                            return;
                        }
                    }
                    break;
                case WM_DISPLAYCHANGE:
                    {
                        // Refreshes the monitor data and repositions the browser, then falls
                        // through to the base handler.
                        UpdateWindowScreen();
                        GetBrowserControl()?.OnWindowMoved();
                    }
                    break;

                case Win32API.WM_DPICHANGED:
                {
                    // The message is fully handled here and never reaches the base handler.
                    HandleDpiChanged(ref m);
                    m.Result = IntPtr.Zero;
                    return;
                }
            }

            base.WndProc(ref m);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // same as the base, but we remove any additional logic - (stop painting background or printing on cache)
        }

        protected override void SetVisibleCore(bool value)
        {
            if (value)
            {
                // Captures the working area of the monitor the window is being shown on.
                _workarea = Screen.GetWorkingArea(this);
            }
            base.SetVisibleCore(value);
        }

        protected override void OnClientSizeChanged(EventArgs e)
        {
            // Runs before the base raises its events, so subscribers already see the updated
            // state.
            UpdateStateChanged();
            base.OnClientSizeChanged(e);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            // Monitor data is captured before the base raises HandleCreated.
            _screenInfo.Update(this);
            base.OnHandleCreated(e);
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            UpdateWindowScreen();
        }
        private int GetFixedWindowStylesForNoResize(int currentStyle)
        {
            if (IsResizeable)
            {
                return currentStyle;
            }

            return DisableAeroSnapWindowStyle(currentStyle);
        }

        /// <summary>
        /// Removes WS_THICKFRAME, so the window has no sizing frame.
        /// </summary>
        private static int DisableAeroSnapWindowStyle(int currentStyle)
        {
            return currentStyle & ~WS_THICKFRAME;
        }
        /// <summary>
        /// Returns false, leaving the message to the system, while DpiScale is 0. When not
        /// dragging, or when no working area is cached, the working area is recomputed from Bounds
        /// (RestoreBounds when minimized); during a drag it comes from the tracked monitor.
        /// Fullscreen uses the full monitor bounds instead.
        /// </summary>
        private bool WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            if (DpiScaleNoInitialized())
            {
                return false;
            }

            var mmi = (Win32API.MINMAXINFO)(Marshal.PtrToStructure(lParam, typeof(Win32API.MINMAXINFO)));

            bool workareaChanged;
            if ((_workarea.IsEmpty || !_dragging))
            {
                var current = WindowState == FormWindowState.Minimized ? RestoreBounds : Bounds;
                var newValue = Screen.GetWorkingArea(current);
                workareaChanged = !_workarea.Equals(newValue);
                _workarea = newValue;
            }
            else
            {
                workareaChanged = !_workarea.Equals(_screenInfo.Monitor.WorkingArea);
                _workarea = _screenInfo.Monitor.WorkingArea;
            }

            var targeBounds = _isFullscreen ? _screenInfo.Monitor.Bounds : _workarea;

            // The maximized position is relative to the monitor origin. A monitor at left 1920
            // with a 40-pixel taskbar on its left has a work area starting at 1960, which gives X
            // = 40.
            mmi.ptMaxPosition.X = Math.Abs(_workarea.Left - _screenInfo.Monitor.Bounds.Left);
            mmi.ptMaxPosition.Y = Math.Abs(_workarea.Top - _screenInfo.Monitor.Bounds.Top);
            mmi.ptMaxSize.X = targeBounds.Width;
            mmi.ptMaxSize.Y = targeBounds.Height;
            // A MaximumSize width of 800 at DpiScale 1.5 gives a 1200-pixel track limit; a zero
            // width or fullscreen falls back to the full target width.
            mmi.ptMaxTrackSize.X = (_maximumSize.Width != 0 && !_isFullscreen) ? (int)(MaximumSize.Width * DpiScale) : Math.Abs(targeBounds.Right - targeBounds.Left);
            mmi.ptMaxTrackSize.Y = (_maximumSize.Height != 0 && !_isFullscreen) ? (int)(MaximumSize.Height * DpiScale) : Math.Abs(targeBounds.Bottom - targeBounds.Top);
            // Capped at the target size: a 1000-pixel minimum at scale 1.5 is 1500, which becomes
            // 1366 on a 1366-wide work area.
            mmi.ptMinTrackSize.X = Math.Min(targeBounds.Width, (int)(_minimumSize.Width * DpiScale));
            mmi.ptMinTrackSize.Y = Math.Min(targeBounds.Height, (int)(_minimumSize.Height * DpiScale));

            Marshal.StructureToPtr(mmi, lParam, true);
            // Monitor notification is deferred during a drag; otherwise a changed working area
            // forces it.
            if (!_dragging)
            {
                UpdateWindowScreen(workareaChanged);
            }
            return true;
        }

        private bool DpiScaleNoInitialized() => DpiScale == 0;

        private void UpdateStateChanged()
        {
            // Repeated size changes with no state change end here, so no duplicate events are
            // raised.
            if (_lastState == WindowState)
            {
                return;
            }
            _prevState = _lastState;
            _lastState = WindowState;
            if (_lastState == FormWindowState.Minimized)
            {
                // the next 2 messages are move and size (resize) - skip size
                _skip_child_resize = 2;
            }

            OnClientStateChanged(_prevState, WindowState);

            StateChanged?.Invoke(this, EventArgs.Empty);
            // 2. notify browsers about window state changed
            // try to show an hiden browser after restore - happens when we restore from minimized state.
            BrowserViewControl viewControl = GetBrowserControl();
            if (_prevState == FormWindowState.Minimized)
            {
                viewControl?.OnWindowMoved(_refreshAfterRestoreFromMinimized);
                _refreshAfterRestoreFromMinimized = false;
            }
            // WasHidden receives true exactly when the new state is Minimized.
            viewControl?.WasHidden(_lastState == FormWindowState.Minimized);
        }

        #region DPI

        private void HandleDpiChanged(ref Message m)
        {
            if (_autoUpdatingSizeDpi)
                return;
            // The low word of wParam is the new DPI, so 144 gives 1.5. lParam holds the suggested
            // window rectangle, which is applied after OnDpiChanged and so overrides any resize
            // made by PerformAutoDPISizing. Any exception from applying it is discarded.
            float dpi = (m.WParam.ToInt32() & 0xFFFF) / 96f;
            OnDpiChanged(dpi);
            try
            {
                Win32API.RECT rect = (Win32API.RECT)Marshal.PtrToStructure(m.LParam, typeof(Win32API.RECT));
                _autoUpdatingSizeDpi = true;
                const int SWP_NOZORDER = 0x0004;
                const int SWP_NOACTIVATE = 0x0010;
                Win32API.SetWindowPos(Handle, 0,
                             rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top,
                             SWP_NOZORDER | SWP_NOACTIVATE);
            }
            catch
            {
            }
            finally
            {
                _autoUpdatingSizeDpi = false;
            }
        }

        /// <summary>
        /// Does nothing when there is no browser child, so DpiScale is not updated in that case.
        /// The browser is told on every call, but DPIChanged fires only when the scale differs,
        /// with the new and old values, before DpiScale is assigned.
        /// </summary>
        protected virtual void OnDpiChanged(double scaleFactor)
        {
            try
            {
                var view = GetBrowserControl();
                if (view == null)
                    return;

                view.OnDPIChanged(scaleFactor);
                if (DpiScale == scaleFactor)
                    return;

                DPIChanged?.Invoke(this, new DPIChangedEventArgs(scaleFactor, DpiScale));
                var olDpi = DpiScale;
                DpiScale = scaleFactor;
                PerformAutoDPISizing(olDpi);
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("changed DPI error", e);
                _autoUpdatingSizeDpi = false;
            }
        }


        /// <summary>
        /// Fix up window size after a DPI change, such that the window keeps the same DIP size as before.
        /// This is achieved by updating the size by the ratio of: (new DPI scale) / (old DPI scale)
        /// </summary>
        protected void PerformAutoDPISizing(double prevDPI)
        {
            if (IsAutoDpiSizingDisabled)
                return;

            // For example, 800 wide going from scale 1.0 to 1.5 gives 1200.
            int targetWidth = (int)(Width / prevDPI * DpiScale);
            int targetHeight = (int)(Height / prevDPI * DpiScale);
            if (targetWidth == Width && targetHeight == Height)
                return;

            int xOffset = 0;

            _autoUpdatingSizeDpi = true;
            var screen = _screenInfo.Monitor;

            // If the enlarged rectangle would fall mostly on another screen, the window shifts
            // left by its growth (400 in the example) so its right edge stays put.
            if (!Screen.FromRectangle(new Rectangle(Location.X, Location.Y, targetWidth, targetHeight)).Equals(screen))
            {
                xOffset = targetWidth - Width;
            }
            const int SWP_NOACTIVATE = 0x0010;
            Win32API.SetWindowPos(Handle, 0, Location.X - xOffset, Location.Y, targetWidth, targetHeight,
                SWP_NOACTIVATE);
            _autoUpdatingSizeDpi = false;
        }

        #endregion

        protected virtual void OnClientStateChanged(FormWindowState prevState, FormWindowState newState) { }

        /// <summary>
        /// Does nothing before Init, while minimized, or when monitor data reports no change and no
        /// notification is forced. The cooldown check applies only when not dragging, and a null
        /// cooldown counts as not cooling down.
        /// </summary>
        protected void UpdateWindowScreen(bool forceNotify = false)
        {
            if (!_initlized_)
                return;
            if (WindowState == FormWindowState.Minimized)
                return;

            if (!_screenInfo.Update(this) && !forceNotify)
                return;

            // if dragging we will block the initial move
            if (!_dragging && (_monitorPropertyChangedCoolDown?.IsCoolingDown() ?? false))
                return;
            MonitorPropertyChanged?.Invoke(this, new MonitorPropertyChangedEventsArgs(_screenInfo.Monitor));
        }
        #endregion
        private bool AdjustMaxClientRect(ref Message m)
        {
            if (WindowState != FormWindowState.Maximized || _isFullscreen)
            {
                return false;
            }

            // MONITOR_DEFAULTTONULL yields zero when the window is on no monitor, and the
            // rectangle is then left unchanged.
            var monitor = Win32API.MonitorFromWindow(m.HWnd, MONITOR_DEFAULTTONULL);
            if (monitor == IntPtr.Zero)
            {
                return false;
            }
            Win32API.MonitorInfoEx monitorInfo = new Win32API.MonitorInfoEx();
            monitorInfo.Init();

            Win32API.GetMonitorInfo(monitor, ref monitorInfo);
            Win32API.NCCALCSIZE_PARAMS nccalcsizeParams = (Win32API.NCCALCSIZE_PARAMS)(Marshal.PtrToStructure(m.LParam, typeof(Win32API.NCCALCSIZE_PARAMS)));
            nccalcsizeParams.rgrc[0].Top = monitorInfo.WorkArea.Top;
            nccalcsizeParams.rgrc[0].Left = monitorInfo.WorkArea.Left;
            nccalcsizeParams.rgrc[0].Right = monitorInfo.WorkArea.Right;
            nccalcsizeParams.rgrc[0].Bottom = monitorInfo.WorkArea.Bottom;
            Marshal.StructureToPtr(nccalcsizeParams, m.LParam, true);
            return true;
        }

        /// <summary>
        /// Only the first child is considered; the result is null when there are no children or the
        /// first child is not a BrowserViewControl.
        /// </summary>
        protected BrowserViewControl GetBrowserControl()
        {
            if (this.Controls?.Count == 0)
                return null;
            return Controls[0] as BrowserViewControl;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style setup: hides the control box and the size grip and loads the icon from
        /// the form's resources.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormBrowserView));
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(379, 321);
            this.ControlBox = false;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "FormBrowserView";
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.ResumeLayout(false);
        }
    }
}
