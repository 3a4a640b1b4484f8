/*
 * Declares the contract for a view control that hosts a CefGlue browser. It exposes the wrapped
 * browser, its container and the WPF dispatcher, and raises property-change and mouse events. It
 * also receives CEF callbacks such as cursor changes, key events, popups, tooltips and
 * renderer-termination notices. A JavaScript callback delegate and a termination-reason enum are
 * declared alongside it.
 */
using IxneVia.BL.Interfaces.Web;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using IxneVia.Client.CommonUtils.Interfaces;
using Xilium.CefGlue;

namespace Ixnevia.Cef.Browser.Views
{
    public interface IWebBrowserControl : INotifyPropertyChanged, IDisposable
    {
        int RendererProcessId { get; set; }

        IWebBrowser WebBrowser { get; }
        IxneVia.BL.Interfaces.Web.IBrowserViewContainer Container { get; }

        Dispatcher Dispatcher { get; }

        string StartUrl { get; set; }

        string CurrentUrl { get; }

        double ScaleFactor { get; }

        string DisplayName { get; set; }

        bool UseTransparency { get; set; }

        bool FullScreenMode { get; set; }

        bool InGameOnly { get; set; }

        bool IsDesktopOnly { get; set; }

        bool EnableSharedTexture { get; set; }
        object Tag { get; set; }

        /// <summary>
        /// Uses the WPF size type from System.Windows, whereas DragableRegion below uses a
        /// System.Drawing region.
        /// </summary>
        System.Windows.Size ControlSize { get; }
        DateTime LastMouseButtonUp { get; }

        bool IsLoading { get; }

        bool IsOldStyleDevTools { get; set; }

        bool DevToolsAsWindow { get; set; }

        bool DisableBlur { get; set; }

        bool CaptureMouseOnMouseDown { get; set; }

        string FullDevToolsUrl { get; }

        System.Drawing.Region DragableRegion { get; set; }

        bool SetCursor(IntPtr cursorHandle, bool isCustom);

        bool OnPreKeyEvent(CefKeyEvent keyEvent);

        void SetPopupSize(CefRectangle rect);

        void SetPopupVisibility(bool visible);

        /// <summary>
        /// The reason is optional and stays null when a caller reports only the crashed flag.
        /// </summary>
        bool RenderProcessTerminated(bool crashed, ProcessTerminationStatus? reason = null);

        event EventHandler<IxneVia.Client.CommonUtils.Interfaces.MouseEventEventArgs> OnMouseEvent;

        event EventHandler<IxneVia.Client.CommonUtils.Interfaces.MouseRegionEventEventArgs> OnMouseRegionEvent;

        /// <summary>
        /// Results come back through the ref arguments, so callers must pass assigned variables and
        /// read them after the call.
        /// </summary>
        void GetScreenPoint(int viewX, int viewY, ref int screenX, ref int screenY);

        bool GetScreenRect(ref int x, ref int y, ref int width, ref int height);

        void ExitFullScreenMode();

        void OnBrowserViewCreated();

        object GetParent();

        void SimulateMouseClick(System.Windows.Point position);

        void Close();

        void ShowDevtools(CefBrowserHost origin, IntPtr windowHandle);

        /// <summary>
        /// Origin defaults to null, so callers may invalidate without naming a browser.
        /// </summary>
        void InvalidateCefClient(IWebBrowser origin = null);

        /// <summary>
        /// By default types is null and overrideExisting is true; removal later takes the same rect
        /// and id pair.
        /// </summary>
        bool RequestMouseRegionEvents(Rect rect, string id, IxneVia.Client.CommonUtils.Interfaces.MouseEventEventArgs.MouseEventType? types = null, bool overrideExisting = true);

        bool RemoveRequestMouseRegionEvents(Rect rect, string id);

        IWebBrowser OpenPopup(string url, CefWindowInfo windowInfo,  CefPopupFeatures popupFeatures);

        void OnTooltip(string text);

        event EventHandler<DragableAreaClickEventArgs> DragableAreaMouseDown;
        Screen GetScreen();

        Dictionary<string, object> GetWebBrowserExtraInfo();

        void RequestFocus();

    }

    public delegate void RunJavascriptCallback(JavascriptCallbackInfo callbackInfo);

    public enum ProcessTerminationStatus
    {
        /// <summary>
        /// As the first member it has value 0, so an unset ProcessTerminationStatus reads as
        /// Termination.
        /// </summary>
        Termination,
        WasKilled,
        ProcessCrashed,
        OutOfMemory
    }

}
