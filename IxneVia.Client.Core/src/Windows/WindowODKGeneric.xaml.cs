/*
 * Hosts an extension's browser content in a WPF window and keeps its overlay state, size, drag,
 * focus and cleanup in step with a view model and the overlay service. The constructor builds a
 * view model from the configuration for the window ID. It binds the IxneviaWindowState dependency
 * property to that view model and registers the window with CommonWindowsManager. State changes
 * then run through the property callback into OWWindowStateSafe and the WindowStateChanged event.
 * Position, size, visibility and maximize requests go through OdkWindowPropertiesVM, while
 * resizing and focus go to the overlay service when the overlay is in the foreground and the
 * window is not desktop-only. CleanUp and OnClosed dispose the browser and drop subscribers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Cef.Browser.Views.Controls;
using Ixnevia.Extensions;
using Ixnevia.ODK.Common;
using IxneVia.BL.Interfaces.Web;
using IxneVia.Client.BL;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils.Taskbar;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.UserControls;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.ViewModels;

using Rectangle = System.Drawing.Rectangle;
using Screen = System.Windows.Forms.Screen;
using Point = System.Windows.Point;

namespace IxneVia.Client.Core.Windows
{
    public partial class WindowODKGeneric : WindowBase, IODKWindow, IWindowId, IWindowWithProperties, IWebBrowserControlContainer, IBrowserViewContainer, IOverlayWindow, IOSRWindow
    {
        #region Consts
        /// <summary>
        /// Extension UIDs whose windows stop reporting user activity: DisableReportingEvents checks
        /// membership, and WindowReportAsUserActive returns the inverse.
        /// </summary>
        private static readonly string[] IgnoreEventsBlackList = new[]
        {
            "pmecpbelmicelkhhcdlonffhgoclgcdbfgmdfhag",
        };
        #endregion /Consts

        #region MembersVariables
        /// <summary>
        /// Declared before IxneviaWindowStateProperty so it is already set when the state callback
        /// can run and log.
        /// </summary>
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        /// <summary>
        /// Must be initialized before IxneviaWindowStateProperty, because static fields initialize
        /// in textual order and Register needs the owner type.
        /// </summary>
        private static Type s_ThisType = typeof(WindowODKGeneric);
        #region Dependency Properties

        // Using a DependencyProperty as the backing store for IxneviaWindowState.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IxneviaWindowStateProperty =
            DependencyProperty.Register("IxneviaWindowState", typeof(eOWWindowState), s_ThisType,
                new PropertyMetadata(IxneviaWindowStateChangedCallback));
        #endregion /Dependency Properties

        /// <summary>
        /// Created on the first DragWindow call and reused after that; OnDragCompleted passes it
        /// the move deltas and CleanUp disposes it.
        /// </summary>
        private OdkOSRWindowDragHelper _dragHelper;

        /// <summary>
        /// Element whose capture ReleaseLastMouseCaptureElement releases; that method clears the
        /// reference afterwards so a second call returns false.
        /// </summary>
        private UIElement m_LastCaptureMouseElement;

        protected readonly WindowODKGenericViewModel _viewModel;

        public event EventHandler<WindowStateChangedEventArgs> WindowStateChanged;

        /// <summary>
        /// Copy of the last state the dependency property callback delivered, set before
        /// WindowStateChanged fires; unlike OWWindowState it does not read DataContext.
        /// </summary>
        public eOWWindowState OWWindowStateSafe { get; private set; } = eOWWindowState.Closed;


        /// <summary>
        /// Reads the state from the view model on each call and reports Closed while DataContext is
        /// null.
        /// </summary>
        public eOWWindowState OWWindowState
        {
            get
            {
                if (ViewModel != null)
                {
                    return ViewModel.IxneviaWindowState;
                }
                
                return eOWWindowState.Closed;
            }
        }

        public string OWWindowStateStr
        {
            get
            {
                // A Minimized state, for example, yields "minimized".
                return OWWindowState.ToString().ToLower();
            }
        }
        public eOWWindowState IxneviaWindowState
        {
            get { return (eOWWindowState)GetValue(IxneviaWindowStateProperty); }
            set { SetValue(IxneviaWindowStateProperty, value); }
        }
        #endregion /MembersVariables

        #region WindowAPIs

        /// <summary>
        /// Runs on every change of IxneviaWindowStateProperty, including values pushed through the
        /// binding from the view model. It stores the new value in OWWindowStateSafe before
        /// forwarding both values, so handlers of WindowStateChanged already see it there.
        /// Exceptions are logged instead of thrown, so a failing handler does not escape the
        /// property update.
        /// </summary>
        private static void IxneviaWindowStateChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                ((WindowODKGeneric)d).OWWindowStateSafe = (eOWWindowState)e.NewValue;
                ((WindowODKGeneric)d).OnIxneviaWindowStateChanged((eOWWindowState)e.NewValue, (eOWWindowState)e.OldValue);
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("update window state callback error", ex);
            }
        }

        /// <summary>
        /// Whether this window should be topmost.
        /// </summary>
        public bool ShouldBeTopmost
        {
            get { return _shouldBeTopmost; }
            set
            {
                if (value != _shouldBeTopmost)
                {
                    _shouldBeTopmost = value;
                }
            }
        }
        private bool _shouldBeTopmost;

        /// <summary>
        /// Only ever turns Topmost on, and only when the flag is set while the overlay service's
        /// model reports it is not in the foreground.
        /// </summary>
        void OnShouldBeTopmostChanged()
        {
            if (ShouldBeTopmost
                && !LoginSession.Instance.OverlayService.Model.InForeground)
            {
                Topmost = true;
            }
        }
        #endregion /window APIs



        /// <summary>
        /// Null whenever _screenInfo is null.
        /// </summary>
        public Screen Monitor => _screenInfo?.Monitor;

        public bool GrabsFocusOnDesktop
        {
            get;
            set;
        }

        public bool IsAltF4Blocked
        {
            get;
            set;
        }

        #region Events
        public event EventHandler BeforeCleanUp;
        public event EventHandler WindowSizeChanged;
        public event EventHandler<DPIChangedEventArgs> DPIChanged;
        public event EventHandler AltF4Blocked;


        #endregion /Events

        #region Private Members

        #endregion /Private Members

        public object RootContent
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a browser only when RootContent is itself a browser container; any other
        /// content, or none, gives null.
        /// </summary>
        public IWebBrowserControl Browser
        {
            get
            {
                if (RootContent is IWebBrowserControlContainer browserContainer)
                {
                    return browserContainer.Browser;
                }

                return null;
            }
        }

        /// <summary>
        /// The getter is fixed at false and assignments are ignored.
        /// </summary>
        public bool SaveLocalHistory
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Set true by the Loaded handler and false by the first Unloaded.
        /// </summary>
        public bool IsLoadedSafe { get; private set; }
        public Extension Extension { get; set; }

        /// <summary>
        /// A DataContext of another type makes the cast throw instead of returning null.
        /// </summary>
        public WindowODKGenericViewModel ViewModel
        {
            get
            {
                if (DataContext == null)
                    return null;

                return (WindowODKGenericViewModel)DataContext;
            }
        }

        /// <summary>
        /// Mirrors Name; while it is empty OnIxneviaWindowStateChanged raises nothing.
        /// </summary>
        private string _windowName = string.Empty;

        /// <summary>
        /// The order below matters: the ID is set before the configuration lookup that uses it, and
        /// DataContext is set before SetBinding because the binding's Source is read through
        /// ViewModel, which reads DataContext.
        /// </summary>
        public WindowODKGeneric(string i_WindowId) : base()
        {
            // Local starting value; the SetBinding call further down replaces it with the view
            // model's state.
            IxneviaWindowState = eOWWindowState.Closed;

            InitializeComponent();
            WindowID = i_WindowId;

            WindowConfiguration = GetWindowConfigurationByWindowID(WindowID);

            var viewModel =
                new WindowODKGenericViewModel(WindowID, WindowConfiguration);

            DataContext = viewModel;
            // The window takes the style its view model names (a transparent app window's).
            viewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(WindowODKGenericViewModel.WindowStyle))
                {
                    Style = (Style)FindResource(viewModel.WindowStyle);
                }
            };
            // Auditing uses the raw window ID as its key.
            AuditingKey = i_WindowId;

            Loaded += WindowODKGeneric_Loaded;

            SizeChanged += WindowODKGeneric_SizeChanged;

            this.Unloaded += WindowODKGeneric_Unloaded;

            // Binds the dependency property to the view model, so view-model state changes reach
            // IxneviaWindowStateChangedCallback and WindowStateChanged.
            SetBinding(IxneviaWindowStateProperty, new Binding(nameof(IxneviaWindowState)) { Source = ViewModel });
            // Captures the XAML name; while it is empty, OnIxneviaWindowStateChanged does not
            // raise WindowStateChanged.
            _windowName = Name;

            // Registered last, once the view model, bindings and handlers are in place.
            CommonWindowsManager.AddODKWinodw(this);
        }

        /// <summary>
        /// For windows configured as always desktop-only, the OSR marking is removed from the
        /// native handle after the base load work.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();

            if (OdkWindowPropertiesVM.IsAlwaysDesktopOnly)
            {
                Win32API.RemoveSetAsOSRWindow(Handle);
            }
        }

        /// <summary>
        /// Returns early while the window is closing. The second check returns when _windowName is
        /// null or empty, so only a named window raises WindowStateChanged.
        /// </summary>
        private void OnIxneviaWindowStateChanged(eOWWindowState newState, eOWWindowState oldState)
        {
            if(IsClosing)
            {
                return;
            }
            if(!String.IsNullOrEmpty(_windowName) == false)
            {
                return;
            }
            this.WindowStateChanged?.Invoke(this, new WindowStateChangedEventArgs(newState, oldState));
        }

        /// <summary>
        /// Raised both here, at the end of an interactive resize, and on each SizeChanged, so
        /// subscribers can get it more than once per resize.
        /// </summary>
        protected override void OnResizingEnded()
        {
            WindowSizeChanged?.Invoke(this, EventArgs.Empty);
        }

        private void WindowODKGeneric_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            WindowSizeChanged?.Invoke(this, EventArgs.Empty);
        }

        private void WindowODKGeneric_Unloaded(object sender, RoutedEventArgs e)
        {
            // The handler removes itself, so only the first Unloaded resets IsLoadedSafe; a later
            // Loaded still sets it back to true.
            this.Unloaded -= WindowODKGeneric_Unloaded;
            IsLoadedSafe = false;
        }

        void WindowODKGeneric_Loaded(object sender, RoutedEventArgs e)
        {
            IsLoadedSafe = true;

            CommonWindowsManager.RemoveWindowSystemMenu(this);

            UserControlBrowserWithPreloader userControlBrowserWithPreloader = this.RootContent as UserControlBrowserWithPreloader;

            // The handle is stored before _screenInfo.Update uses it to find the window's monitor.
            _handle = this.Handle;

            _screenInfo.Update(_handle);

            // The first load moves a Closed window to Normal, which goes through the state
            // callback like any other change.
            if (this.IxneviaWindowState == eOWWindowState.Closed)
            {
                this.IxneviaWindowState = eOWWindowState.Normal;
            }

            // Focus is given only when GrabsFocusOnDesktop is set and the root content is the
            // preloader browser control.
            if (GrabsFocusOnDesktop && userControlBrowserWithPreloader != null)
            {
                userControlBrowserWithPreloader.BrowserChromium?.Focus();
            }

            if (userControlBrowserWithPreloader != null)
            {
                // Only the preloader browser gets the drag-area hook; CleanUp removes the same
                // handler under the same type check.
                this.Browser.DragableAreaMouseDown += OnDragableAreaMouseDown;
            }

            // A failure while hiding from the taskbar is logged and does not escape the Loaded
            // handler.
            try
            {
                HideFromTaskBarIfNecessary();
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("WindowODKGeneric_Loaded error " + sender.ToString(), ex);
            }
        }

        private void OnDragableAreaMouseDown(object sender, DragableAreaClickEventArgs e)
        {
            // The mouse-down counts as handled only when DragWindow reports that a drag started.
            e.Handled = DragWindow();
        }

        private void HideFromTaskBarIfNecessary()
        {
            IntPtr hWnd = new WindowInteropHelper(this).Handle;

            // Only a window with ShowInTaskbar false and a created handle is taken out of the
            // taskbar and Alt+Tab.
            if (!this.ShowInTaskbar && hWnd != IntPtr.Zero)
            {
                CommonWindowsManager.RemoveWindowFromTaskBarAndAltTab(hWnd);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // RootContent becomes Content only when the template is applied; setting RootContent
            // later does not change Content on its own.
            Content = RootContent;
        }

        protected override TaskbarWindowOptions GetWindowTaskbarOptions()
        {
            // With no extension, UID falls back to an empty string while Name and IconPath are
            // null.
            return new TaskbarWindowOptions
            {
                UID = Extension?.ExtensionData.UID ?? String.Empty,
                Name = Extension?.ExtensionData.DisplayName,
                IconPath = Extension?.ExtensionData?.TaskbarIcon
            };
        }

        /// <summary>
        /// Order: the right-click handlers come off first, then BeforeCleanUp is raised while
        /// RootContent and Extension are still set. The browser is then closed and disposed, the
        /// events and extension are cleared, the drag helper is disposed, and the base cleanup runs
        /// last.
        /// </summary>
        protected override void CleanUp()
        {
            PreviewMouseRightButtonDown -= IgnoreRightClickHandler;
            PreviewMouseRightButtonUp -= IgnoreRightClickHandler;
            BeforeCleanUp?.Invoke(this, EventArgs.Empty);

            if (RootContent is UserControlBrowserWithPreloader userControlBrowserWithPreloader)
            {
                this.Browser.DragableAreaMouseDown -= OnDragableAreaMouseDown;
                userControlBrowserWithPreloader.Close();
                userControlBrowserWithPreloader.BrowserChromium.Dispose();
                // Clearing RootContent means a later OnClosed no longer finds this browser to
                // dispose again.
                RootContent = null;
            }

            this.WindowStateChanged = null;
            BeforeCleanUp = null;
            WindowSizeChanged = null;

            Extension = null;

            _dragHelper?.Dispose();
            _dragHelper = null;

            base.CleanUp();
        }

        /// <summary>
        /// Disposes the browser only if RootContent still holds it, logging any failure as
        /// critical, then drops WindowStateChanged subscribers before the base close.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            this.SizeChanged -= WindowODKGeneric_SizeChanged;

            try
            {
                if(RootContent is UserControlBrowserWithPreloader userControlBrowserWithPreloader)
                {
                    userControlBrowserWithPreloader.BrowserChromium?.Dispose();
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogCriticalEx("OnClosed error:" + WindowID, ex);
            }
            this.WindowStateChanged = null;

            base.OnClosed(e);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // The cursor position taken here becomes MouseDownPosition, and OnMouseUp clears it.
            DPIHelper.GetCursorPos(out var cursorPos, true);
            MouseDownPosition = cursorPos;

            base.OnMouseDown(e);
        }

        public bool ReleaseLastMouseCaptureElement()
        {
            if(m_LastCaptureMouseElement != null)
            {
                m_LastCaptureMouseElement.ReleaseMouseCapture();
                m_LastCaptureMouseElement = null;
                return true;
            }
            return false;
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            // Only a left-button release during a drag completes it; the in-game drag state below
            // is reset on every mouse-up.
            if (IsDragging && e.ButtonState == MouseButtonState.Released && e.ChangedButton == MouseButton.Left)
            {
                CompleteDrag();
            }
            // Complete InGameDragging
            MouseDownPosition = null;
            IsInGameDragging = false;
            base.OnMouseUp(e);
        }

        protected override bool WindowReportAsUserActive()
        {
            return !DisableReportingEvents;
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            UpdateWindowScreen();

            base.OnLocationChanged(e);

            // Cleared after every move, so IsRestoring stays true only until the next location
            // change.
            _restoring = false;
        }

        protected override void UpdateWindowScreen()
        {
            // Nothing further happens when _screenInfo.Update returns false.
            if(!_screenInfo.Update(Handle))
            {
                return;
            }

            // When the overlay is in the foreground and the window is not desktop-only, the
            // monitor notification is left to the application's move event.
            if (!IsDesktopOnly
                    && LoginSession.Instance.OverlayService.Model.InForeground)
            {
                // The user has clicked inside the window,
                // which means we should expect the window WM_MOVE event from the application.
                return;
            }
            
            NotifyMonitorChanged();
        }

        protected override void OnDragCompleted()
        {
            // Each delta is the current position minus the one recorded at drag start, and 0 when
            // there is no properties view model. For example, a start Left of 100 and an end Left
            // of 160 give deltaRight 60.
            double deltaRight = WindowPropertiesVM?.Left - m_InitialWindowLeft ?? 0d;
            double deltaBottom = WindowPropertiesVM?.Top - m_InitialWindowTop ?? 0;
            _dragHelper?.OnDragCompleted(deltaRight, deltaBottom);
            base.OnDragCompleted();
        }

        /// <summary>
        /// False when there is no extension or extension data, and true only for UIDs in
        /// IgnoreEventsBlackList.
        /// </summary>
        public bool DisableReportingEvents
        {
            get
            {
                if(Extension == null || Extension.ExtensionData == null)
                {
                    return false;
                }

                if(IgnoreEventsBlackList.Contains(Extension.ExtensionData.UID))
                {
                    return true;
                }

                return false;
            }
        }

        public void SetTitle(string i_Title)
        {
            // A null title is stored as an empty string.
            if(i_Title == null)
            {
                i_Title = String.Empty;
            }

            // Invoke runs the assignment synchronously on the window's dispatcher thread, so
            // callers on other threads wait until the title is set.
            this.Dispatcher.Invoke(
                new Action<string>((title) => this.Title = title), i_Title);
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="i_StatusMessage"></param>
        public void SetStatusMessage(string i_StatusMessage)
        {

        }

        /// <summary>
        /// Each call adds another pair of handlers; CleanUp removes one subscription of each.
        /// </summary>
        public void DisableRightClick()
        {
            this.PreviewMouseRightButtonDown += IgnoreRightClickHandler;
            this.PreviewMouseRightButtonUp += IgnoreRightClickHandler;
        }

        /// <summary>
        /// The helper is kept across calls, and its result is returned unchanged.
        /// </summary>
        public bool DragWindow(Action<DragWindowCompleteArgs> onComplete = null)
        {
            _dragHelper = _dragHelper ?? new OdkOSRWindowDragHelper(this);
            return _dragHelper.DragWindow(onComplete);
        }

        void IgnoreRightClickHandler(object i_Sender, MouseButtonEventArgs i_MouseButtonEventArgs)
        {
            i_MouseButtonEventArgs.Handled = true;
        }

        /// <summary>
        /// A maximized window refuses to resize. When the overlay is in the foreground and the
        /// window is not currently desktop-only, the resize goes to the overlay service with the
        /// native handle and content rectangle; otherwise the window's own DragResize handles it.
        /// </summary>
        public bool TryStartDragResize(IxneVia.BL.Interfaces.Enums.eWindowDragEdge i_Edge, ODKv2API.ODKRect i_ContentRect)
        {
            if(OdkWindowPropertiesVM.IsMaximized)
            {
                // If window is already maximized, we can't resize it.
                // and receiving resize start event is probably due to a race condition. exiting method.
                return false;
            }

            if (OdkWindowPropertiesVM.GetIsCurrentlyDesktopOnly() == false
                && LoginSession.Instance.OverlayService.Model.InForeground)
            {
                IntPtr windowHandle = new WindowInteropHelper(this).Handle;

                // A null ODK rectangle becomes Rectangle.Empty; left 10, top 20, width 300, height
                // 200 becomes Rectangle(10, 20, 300, 200).
                Rectangle contentRect = i_ContentRect == null ? Rectangle.Empty : new Rectangle(i_ContentRect.left, i_ContentRect.top, i_ContentRect.width, i_ContentRect.height);

                return LoginSession.Instance.OverlayService.StartResizeWindow(windowHandle, i_Edge, contentRect);
            }
            
            return DragResize(i_Edge);
        }

        /// <summary>
        /// Blocks the key only when the flag is set, F4 is down and either Alt key is down; it then
        /// marks the event handled and raises AltF4Blocked.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (IsAltF4Blocked)
            {
                if (Keyboard.IsKeyDown(Key.F4))
                {
                    if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                    {
                        e.Handled = true;
                        AltF4Blocked?.Invoke(this, new EventArgs());
                    }
                }
            }
        }

        #region Interface : IODKWindow
        /// <summary>
        /// The IODKWindow members below forward directly to the matching Window members.
        /// </summary>
        System.Windows.Threading.Dispatcher IODKWindow.Dispatcher => Dispatcher;

        bool IODKWindow.IsVisible => IsVisible;

        bool IODKWindow.Topmost
        {
            get { return Topmost; }
            set { Topmost = value; }
        }

        double IODKWindow.Opacity
        {
            get { return Opacity; }
            set { Opacity = value; }
        }

        WindowState IODKWindow.WindowState
        {
            get { return WindowState; }
            set { WindowState = value; }
        }

        bool IODKWindow.ShowInTaskbar
        {
            get { return ShowInTaskbar; }
            set { ShowInTaskbar = value; }
        }

        event EventHandler IODKWindow.LocationChanged
        {
            add { LocationChanged += value; }
            remove { LocationChanged -= value; }
        }

        event RoutedEventHandler IODKWindow.Loaded
        {
            add { this.Loaded += value; }
            remove { this.Loaded -= value; }
        }

        event EventHandler IODKWindow.Closed
        {
            add { Closed += value; }
            remove { Closed -= value; }
        }

        object IODKWindow.Tag
        {
            get { return this.Tag; }
            set { this.Tag = value; }
        }

        #endregion

        #region Interface : IOverlayWindow
        protected override bool ShouldSetWindowPropertiesByWindow => false;
        public WindowProperties WindowProperties => WindowPropertiesVM;

        /// <summary>
        /// This window always reports itself as a non-OSR window.
        /// </summary>
        public Ixnevia.ODK.Common.ODKv2API.WindowType WindowType => Ixnevia.ODK.Common.ODKv2API.WindowType.NonOsrWindow;

        public bool IsDPIAware => true;

        /// <summary>
        /// Null input, or a null icon from IconUtil, leaves Icon unchanged; any exception is logged
        /// instead of thrown.
        /// </summary>
        public void SetWindowIcon(System.Drawing.Bitmap icon)
        {
            try
            {
                if (icon == null)
                {
                    return;
                }
                var iCon = IconUtil.CreateIcon(icon);
                if (iCon == null)
                {
                    return;
                }
                var ms = new System.IO.MemoryStream();
                iCon.Save(ms);
                // Save leaves the stream at its end, so it is rewound before BitmapFrame reads it.
                ms.Position = 0;
                var bitFrame = System.Windows.Media.Imaging.BitmapFrame.Create(ms);
                base.Icon = bitFrame;
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx($"Error creating or setting window icon: {WindowID}", e);
            }
        }

        
        public Point WindowPosition
        {
            get
            {
                return new Point(OdkWindowPropertiesVM.Left, OdkWindowPropertiesVM.Top);
            }

            // Coordinates are truncated to int, so an X of 100.7 moves the window to 100.
            set
            {
                OdkWindowPropertiesVM.Move((int)value.X, (int)value.Y);
            }
        }

        public Size WindowSize
        {
            get
            {
                return new Size(OdkWindowPropertiesVM.Width, OdkWindowPropertiesVM.Height);
            }

            set
            {
                // Width and height are truncated to int, as with WindowPosition.
                OdkWindowPropertiesVM.ChangeSize((int)value.Width, (int)value.Height);
            }
        }

        public bool IsWindowHidden => OdkWindowPropertiesVM.Visibility == Visibility.Hidden;

        public bool IsResizeable { get; set; }

        public void CollapseWindow()
        {
            OdkWindowPropertiesVM.Visibility = Visibility.Collapsed;
        }

        public bool IsDesktopOnly => OdkWindowPropertiesVM.GetIsCurrentlyDesktopOnly();

        public bool IsMaximized => OdkWindowPropertiesVM.IsMaximized;

        public bool IsMouseLeftButtonDown => Mouse.LeftButton != MouseButtonState.Released;

        /// <summary>
        /// _windowName is updated even when WPF rejects the value as a Name and the exception is
        /// swallowed. A non-empty value lets state changes raise WindowStateChanged.
        /// </summary>
        public string WindowName
        {
            get
            {
                return _windowName;
            }
            set
            {
                _windowName = value;
                try
                {
                    Name = value;
                }
                catch { }
            }
        }

        public OdkWindowProperties OdkWindowPropertiesVM => WindowPropertiesVM as OdkWindowProperties;

        /// <summary>
        /// While the overlay is in the foreground and the window is not desktop-only, the window
        /// counts as fully visible without further checks; otherwise WindowUtils decides from the
        /// handle.
        /// </summary>
        public WindowUtils.WindowVisibiltyType IsWindowVisibleToUser()
        {
            // If window is IOSR and we are OOSR, we might add IsDesktopOnly to the heuristic check.
            // we must use the current OSR status, because Always DesktopOnly windows are still true model.
            // we're going to use LastVisibilityOverlayForeground as OOSR/IOSR flag.
            if (IsDesktopOnly == false)
            {
                if (LoginSession.Instance.OverlayService.Model?.InForeground ?? false)
                {
                    return WindowUtils.WindowVisibiltyType.Full;
                }
            }

            return WindowUtils.IsWindowVisibleToUser(Handle, IsDesktopOnly);
        }

        /// <summary>
        /// When the overlay service refuses focus, the method returns false without touching WPF
        /// focus. The browser is asked for focus only when it is in-game only.
        /// </summary>
        public bool RequestInGameFocus()
        {
            IntPtr windowHandle = new WindowInteropHelper(this).Handle;

            var success = LoginSession.Instance.OverlayService.RequestOverlayFocus(windowHandle);

            if(success == false)
            {
                return false;
            }

            if (this.Browser.InGameOnly)
            {
                this.Browser.RequestFocus();
            }

            this.Focus();
            return true;
        }
        public bool IsRestoring => _restoring;

        public void Restore()
        {
            // IsRestoring is true only while a minimized window is being unminimized and
            // unmaximized, so handlers run by those calls can tell a restore apart.
            _restoring = this.OWWindowState == eOWWindowState.Minimized;
            ViewModel.Unminimize();
            OdkWindowPropertiesVM.Unmaximize();
            _restoring = false;
        }

        public void MinimizeWindow()
        {
            ViewModel.Minimize();
        }

        public void Maximize()
        {
            OdkWindowPropertiesVM.Maximize();
            // Refreshes the view model state so the binding reports the maximize.
            ViewModel?.RefreshIxneviaWindowState();
        }

        void IODKWindow.HideWindow()
        {
            ViewModel.HideWindow();
        }

        public void TrackVisibility()
        {
            LoginSession.Instance?.OcclusionTrackerService?.TrackVisiblity(this);
        }

        public System.Drawing.Size MinimumSize
        {
            // Minimum width and height are truncated to int.
            get { return new System.Drawing.Size((int)MinWidth, (int)MinHeight); }
            set
            {
                MinWidth = value.Width;
                MinHeight = value.Height;
            }
        }

        public WidgetProperties WidgetProperties
        {
            // The getter tolerates a missing view model or properties; the setter expects both to
            // exist.
            get => ViewModel?.OdkWindowProperties?.WidgetProperties;
            set => ViewModel.OdkWindowProperties.WidgetProperties = value;
        }

        #endregion /Interface : IOverlayWindow

        #region Interface : IBrowserViewContainer
        #endregion /Interface : IBrowserViewContainer
    }
}
