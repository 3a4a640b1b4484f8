/*
 * Presents an extension's iframe as an IWebBrowserControl so the ODK API container can treat it
 * like a full browser control. The constructor looks up the extension by uid and creates an
 * IxneviaApiContainer bound to this control only when the lookup succeeds. That container then
 * serves the extra info, ODK setup and API members. Geometry, input and display members forward to
 * the host page's control, while most setters and the popup, devtools, tooltip and mouse-region
 * members do nothing or return false or null. Dispose releases the container and leaves the
 * control without one.
 */
namespace IxneVia.Client.Core.Web.CEF
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Threading;
    using Ixnevia.Cef.Browser.Views;
    using IxneVia.Client.BL.ODKAdapters;
    using IxneVia.Client.CommonUtils.Interfaces;
    using IxneVia.Client.Core.ODKv2;
    using IxneVia.Client.Core.Managers;
    using IxneVia.Client.Core.Windows;
    using Ixnevia.Extensions;
    using IxneVia.Client.CommonUtils.Logging;
    using Xilium.CefGlue;
    using IxneVia.BL.Interfaces.ODKv2;
    using IxneVia.BL.Interfaces.Web;

    internal class ExtensionIFrameControl : IWebBrowserControl, IIxneviaApiContainer
    {
        #region Private Fields
        /// <summary>
        /// Control of the page that hosts the iframe. Most members read it without a null check, so
        /// it must be set; only FullDevToolsUrl and SetCursor tolerate null.
        /// </summary>
        private readonly IWebBrowserControl _hostControl;
        /// <summary>
        /// Exposed as WebBrowser; StartUrl and CurrentUrl read the separate Webview property
        /// instead.
        /// </summary>
        private readonly ExtensionIFrameWebView _webView;
        /// <summary>
        /// Null when the uid matched no extension, and again after Dispose.
        /// </summary>
        private IxneviaApiContainer _api;
        readonly Extension _extension;
        #endregion

        /// <summary>
        /// If the uid is unknown, _api stays null. Members that use _api?. tolerate this.
        /// IxneviaApi, HasInternalApi, IxneviaInternal, HasStoreApi and IxneviaStoreAPI read _api
        /// directly, so they require a known extension.
        /// </summary>
        public ExtensionIFrameControl(string uid, string url, ExtensionIFrameWebView webView, IWebBrowserControl hostControl)
        {
            this._hostControl = hostControl;
            this._webView = webView;
            // A null result ends the constructor early, so _api stays null and _extension is null
            // as well.
            _extension = AppCenter.Instance.ExtensionManager.GetExtension(uid);

            if(_extension == null)
            {
                return;
            }

            // The container is bound to this iframe control rather than to _hostControl.
            _api = new IxneviaApiContainer(this, _extension);
        }

        #region Internal Properties
        /// <summary>
        /// Set from outside. StartUrl and CurrentUrl both read it, so both report the same start
        /// URL and neither follows later navigation.
        /// </summary>
        internal ExtensionIFrameWebView Webview { get; set; }

        internal IxneviaApiContainer Api => _api;
        #endregion

        #region IWebBrowserControl
        public IWebBrowserControl Control => this;

        public void RequestFocus()
        {
        }

        public Dictionary<string, object> GetWebBrowserExtraInfo()
        {
            // Returns null when no container exists, either for an unknown uid or after Dispose.
            return _api?.GetWebBrowserExtraInfo() ?? null;
        }

        /// <summary>
        /// Read-only in effect: the renderer is the host's, and assigned values are dropped, as
        /// with the other empty setters.
        /// </summary>
        public int RendererProcessId { get => _hostControl.RendererProcessId; set { } }

        public IWebBrowser WebBrowser => _webView;
        public IxneVia.BL.Interfaces.Web.IBrowserViewContainer Container => _hostControl.Container;
        public Dispatcher Dispatcher => _hostControl.Dispatcher;

        public string StartUrl { get => Webview.StartUrl; set { } }

        public string CurrentUrl => Webview.StartUrl;

        public double ScaleFactor => _hostControl.ScaleFactor;

        public event EventHandler<MouseEventEventArgs> OnMouseEvent;
        public event EventHandler<MouseRegionEventEventArgs> OnMouseRegionEvent;

        public string DisplayName
        {
            get => null;
            set { }
        }

        public bool UseTransparency { get => _hostControl.UseTransparency; set { } }

        /// <summary>
        /// One of only two setters that forward to the host, so toggling full screen here changes
        /// the host control; CaptureMouseOnMouseDown is the other.
        /// </summary>
        public bool FullScreenMode { get => _hostControl.FullScreenMode; set => _hostControl.FullScreenMode = value; }

        public bool InGameOnly { get => _hostControl.InGameOnly; set { } }

        public bool IsDesktopOnly { get => _hostControl.IsDesktopOnly; set { } }

        public bool EnableSharedTexture { get => _hostControl.EnableSharedTexture; set { } }

        public object Tag { get ; set ; }
        public event EventHandler<System.Drawing.Region> DragableAreaChanged;
        public Size ControlSize => _hostControl.ControlSize;
        public DateTime LastMouseButtonUp => _hostControl.LastMouseButtonUp;
        public bool IsProxy { get =>false; set { } }
        public bool IsLoading => false;
        public bool IsOldStyleDevTools { get => _hostControl.IsOldStyleDevTools; set { } }
        public bool DevToolsAsWindow { get =>_hostControl.DevToolsAsWindow; set { } }
        public bool DisableBlur { get => _hostControl.DisableBlur; set { } }
        public bool CaptureMouseOnMouseDown { get => _hostControl.CaptureMouseOnMouseDown; set => _hostControl.CaptureMouseOnMouseDown = value; }

        public event EventHandler<DragableAreaClickEventArgs> DragableAreaMouseDown;

        /// <summary>
        /// Like the other direct _api readers below, this throws NullReferenceException after
        /// Dispose as well as for an unknown uid.
        /// </summary>
        public global::Ixnevia.ODK.Common.ODKv2API.IIxneviaAPI IxneviaApi => _api.IxneviaApi;

        public bool HasInternalApi => _api.IxneviaInternal != null;
        public IxneviaInternalApi IxneviaInternal => _api.IxneviaInternal;

        public bool HasStoreApi => _api.IxneviaStoreAPI!=null;
        public ODKv2.Store.IxneviaStoreApi IxneviaStoreAPI => _api.IxneviaStoreAPI;

        public string FullDevToolsUrl => _hostControl?.FullDevToolsUrl;


        public System.Drawing.Region DragableRegion { get => null; set { } }

        public void InitODK(string url)
        {
            // Uses the extension found in the constructor and no window data; does nothing without
            // a container.
            _api?.InitODK(_extension, url, null);
        }

        public void InitODK(Extension extension, string url, CreateWindowData windowData)
        {
            // A null extension argument falls back to the constructor's extension.
            _api?.InitODK(extension ?? _extension, url, windowData);
        }

        public bool SetCursor(IntPtr cursorHandle, bool isCustom)
        {
            // Returns false when there is no host control to set the cursor on.
            return _hostControl?.SetCursor(cursorHandle, isCustom) ?? false;
        }

        public bool OnPreKeyEvent(CefKeyEvent keyEvent)
            => _hostControl.OnPreKeyEvent(keyEvent);

        public void SetPopupSize(CefRectangle rect)
        {
        }

        public void SetPopupVisibility(bool visible)
        {
        }

        public bool RenderProcessTerminated(bool crashed, ProcessTerminationStatus? reason)
        {
            return _hostControl.RenderProcessTerminated(crashed, reason);
        }

        public void GetScreenPoint(int viewX, int viewY, ref int screenX, ref int screenY)
        {
        }

        /// <summary>
        /// Reports no screen rectangle and leaves the ref arguments unchanged.
        /// </summary>
        public bool GetScreenRect(ref int x, ref int y, ref int width, ref int height)
            => false;

        public void ExitFullScreenMode()
        {
            _hostControl.ExitFullScreenMode();
        }

        public void OnBrowserViewCreated()
        {
        }


        public object GetParent()
        {
            return _hostControl.GetParent();
        }

        public void SimulateMouseClick(Point position)
        {
        }

        public void Close()
        {
        }

        public void ShowDevtools(CefBrowserHost origin, IntPtr windowHandle)
        {
        }

        public void InvalidateCefClient(IWebBrowser origin = null)
        {
        }

        public bool RequestMouseRegionEvents(Rect rect, string id = null, MouseEventEventArgs.MouseEventType? types = default, bool overrideExisting = true)
        => false;

        public bool RemoveRequestMouseRegionEvents(Rect rect, string id)
        => false;

        public IWebBrowser OpenPopup(string url, CefWindowInfo windowInfo, CefPopupFeatures popupFeatures)
        {
            return null;
        }

        public void OnTooltip(string text)
        {
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void Dispose()
        {
            // After this, _api?. members return null or do nothing; the host control and web view
            // are not disposed here.
            _api?.Dispose();
            _api = null;
        }

        public System.Windows.Forms.Screen GetScreen()
        {
            return null;
        }

        #endregion
    }
}
