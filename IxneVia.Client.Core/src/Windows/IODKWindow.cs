/*
 * Contract for an extension window. It combines the window id, window properties and browser
 * container contracts with state, geometry, drag and resize, focus and visibility operations, and
 * with events for size, DPI, location, drag, resize, close, state and monitor changes.
 */
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Cef.Browser.Views.Controls;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Web;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Media;

namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// Delegate that reports a resize with width and height as doubles.
    /// </summary>
    public delegate void ResizeEvent(
        object sender,
        double width,
        double height);

    public interface IODKWindow
        : IWindowId
        , IWindowWithProperties
        , IWebBrowserControlContainer
        , IBrowserViewContainer
    {
        Ixnevia.ODK.Common.ODKv2API.WindowType WindowType { get; }
        Extension Extension { get; set; }
        IntPtr Handle { get; }
        IntPtr HandleSafe { get; }
        System.Windows.Threading.Dispatcher Dispatcher { get; }
        string Title { get; set; }
        bool IsWindowHidden { get; }
        bool IsVisible { get; }
        bool Topmost { get; set; }
        double Opacity { get; set; }
        bool ShouldBeTopmost { get; set; }
        WindowState WindowState { get; set; }
        /// <summary>
        /// Uses eOWWindowState, which has members that WPF WindowState lacks, such as Hidden,
        /// Closed and several minimized variants.
        /// </summary>
        eOWWindowState OWWindowState { get; }
        eOWWindowState OWWindowStateSafe { get; }
        string OWWindowStateStr { get; }
        bool IsDragging { get; }
        bool IsResizing { get; }
        bool IsDesktopOnly { get; }
        bool IsInGameDragging { get; set; }
        bool IsMaximized { get; }
        bool GrabsFocusOnDesktop { get; set; }
        /// <summary>
        /// Position and size use the WPF Point and Size types, while MinimumSize below uses
        /// System.Drawing.Size.
        /// </summary>
        Point WindowPosition { get; set; }
        Size WindowSize { get; set; }
        bool ShowInTaskbar { get; set; }
        string WindowName { get; set; }
        Object Tag { get; set; }
        bool IsClosing { get; }
        bool IsLoadedSafe { get; }
        double DpiScale { get; }
        bool IsMouseLeftButtonDown { get; }
        bool DisableReportingEvents { get; }
        bool IsAltF4Blocked { get; set; }
        bool IsResizeable { get; set; }
        bool IsRestoring { get; }
        /// <summary>
        /// Returns a Windows Forms Screen, so this contract depends on both WPF and Windows Forms
        /// types.
        /// </summary>
        System.Windows.Forms.Screen Monitor { get; }

        event EventHandler WindowSizeChanged;
        event EventHandler<DPIChangedEventArgs> DPIChanged;
        event EventHandler LocationChanged;
        event EventHandler<DragStartedEventArgs> DragStarted;
        /// <summary>
        /// DragCompleted and ResizeCompleted use the custom DragEvent and ResizeEvent delegates
        /// instead of EventHandler.
        /// </summary>
        event DragEvent DragCompleted;
        event ResizeEvent ResizeCompleted;
        event EventHandler Closed;
        event EventHandler AltF4Blocked;
        event RoutedEventHandler Loaded;
        event EventHandler<WindowStateChangedEventArgs> WindowStateChanged;
        event EventHandler<MonitorPropertyChangedEventsArgs> MonitorPropertyChanged;

        void SetWindowIcon(System.Drawing.Bitmap icon);
        void ShowWindow();
        void HideWindow();
        void CollapseWindow();
        bool Focus();
        void CloseWindow();
        void Restore();
        /// <summary>
        /// onComplete is optional and defaults to null; the bool result is returned separately from
        /// the callback.
        /// </summary>
        bool DragWindow(Action<DragWindowCompleteArgs> onComplete = null);
        void MinimizeWindow();
        void Maximize();
        /// <summary>
        /// Starts a drag-resize from the given edge, with an ODKRect passed alongside it; the bool
        /// reports the outcome.
        /// </summary>
        bool TryStartDragResize(eWindowDragEdge edge, ODKv2API.ODKRect conntect);
        bool ReleaseLastMouseCaptureElement();
        void BringToFront();
        /// <summary>
        /// Returns a WindowUtils visibility type rather than a plain bool.
        /// </summary>
        WindowUtils.WindowVisibiltyType IsWindowVisibleToUser();
        void TrackVisibility();
        bool RequestInGameFocus();
        System.Drawing.Size MinimumSize { get; set; }
        bool IsDPIAware { get; }
    }
}
