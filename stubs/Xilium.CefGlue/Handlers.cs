// Stand-in for the Chromium renderer binding (Xilium.CefGlue): the client and its handler bases.
// Each handler method does what the renderer does when nobody overrides it.
using System;

namespace Xilium.CefGlue
{
    public abstract class CefClient : CefRefCounted
    {
        protected virtual CefDisplayHandler GetDisplayHandler() => null;
        protected virtual CefLifeSpanHandler GetLifeSpanHandler() => null;
        protected virtual CefLoadHandler GetLoadHandler() => null;
        protected virtual CefRenderHandler GetRenderHandler() => null;
        protected virtual CefKeyboardHandler GetKeyboardHandler() => null;
        protected virtual CefFocusHandler GetFocusHandler() => null;
        protected virtual CefRequestHandler GetRequestHandler() => null;
        protected virtual CefPermissionHandler GetPermissionHandler() => null;
        protected virtual CefDragHandler GetDragHandler() => null;

        protected virtual bool OnProcessMessageReceived(CefBrowser browser, CefFrame frame, CefProcessId sourceProcess, CefProcessMessage message) => false;

        internal CefLifeSpanHandler GetLifeSpanHandlerInternal() => GetLifeSpanHandler();
        internal CefLoadHandler GetLoadHandlerInternal() => GetLoadHandler();
        internal CefDisplayHandler GetDisplayHandlerInternal() => GetDisplayHandler();
        internal CefRequestHandler GetRequestHandlerInternal() => GetRequestHandler();

        /// <summary>Hands a message from the renderer to this client, as the renderer would.</summary>
        public bool ReceiveProcessMessage(CefBrowser browser, CefFrame frame, CefProcessId sourceProcess, CefProcessMessage message)
            => OnProcessMessageReceived(browser, frame, sourceProcess, message);
    }

    public abstract class CefDisplayHandler : CefRefCounted
    {
        protected virtual void OnAddressChange(CefBrowser browser, CefFrame frame, string url) { }
        protected virtual void OnTitleChange(CefBrowser browser, string title) { }
        protected virtual void OnFaviconUrlChange(CefBrowser browser, string[] iconUrls) { }
        protected virtual void OnFullscreenModeChange(CefBrowser browser, bool fullscreen) { }
        protected virtual bool OnTooltip(CefBrowser browser, string text) => false;
        protected virtual void OnStatusMessage(CefBrowser browser, string value) { }
        protected virtual bool OnConsoleMessage(CefBrowser browser, CefLogSeverity level, string message, string source, int line) => false;
        protected virtual bool OnAutoResize(CefBrowser browser, ref CefSize newSize) => false;
        protected virtual void OnLoadingProgressChange(CefBrowser browser, double progress) { }
        protected virtual bool OnCursorChange(CefBrowser browser, IntPtr cursorHandle, CefCursorType type, CefCursorInfo customCursorInfo) => false;

        internal void RaiseAddressChange(CefBrowser browser, CefFrame frame, string url) => OnAddressChange(browser, frame, url);
    }

    public abstract class CefLifeSpanHandler : CefRefCounted
    {
        protected virtual bool OnBeforePopup(CefBrowser browser, CefFrame frame, int popupId, string targetUrl, string targetFrameName, CefWindowOpenDisposition targetDisposition, bool userGesture, CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client, CefBrowserSettings settings, ref CefDictionaryValue extraInfo, ref bool noJavascriptAccess) => false;
        protected virtual void OnAfterCreated(CefBrowser browser) { }
        protected virtual bool DoClose(CefBrowser browser) => false;
        protected virtual void OnBeforeClose(CefBrowser browser) { }
        protected virtual void OnRenderFrameHostCreated(CefBrowser browser, string siteUrl, string frameUrl, int pid, bool isMain, bool isCrossProcess) { }
        protected virtual bool OnOpenUrlFromProxyFrame(CefBrowser browser, string targetUrl) => false;

        internal void RaiseAfterCreated(CefBrowser browser) => OnAfterCreated(browser);
        internal bool RaiseDoClose(CefBrowser browser) => DoClose(browser);
        internal void RaiseBeforeClose(CefBrowser browser) => OnBeforeClose(browser);
    }

    public abstract class CefLoadHandler : CefRefCounted
    {
        protected virtual void OnLoadingStateChange(CefBrowser browser, bool isLoading, bool canGoBack, bool canGoForward) { }
        protected virtual void OnLoadStart(CefBrowser browser, CefFrame frame, CefTransitionType transitionType) { }
        protected virtual void OnLoadEnd(CefBrowser browser, CefFrame frame, int httpStatusCode) { }
        protected virtual void OnLoadError(CefBrowser browser, CefFrame frame, CefErrorCode errorCode, string errorText, string failedUrl) { }

        internal void RaiseLoadingStateChange(CefBrowser browser, bool isLoading)
        {
            browser.IsLoading = isLoading;
            OnLoadingStateChange(browser, isLoading, browser.CanGoBack, browser.CanGoForward);
        }

        internal void RaiseLoadStart(CefBrowser browser, CefFrame frame) => OnLoadStart(browser, frame, CefTransitionType.Explicit);
        internal void RaiseLoadEnd(CefBrowser browser, CefFrame frame, int status) => OnLoadEnd(browser, frame, status);
        internal void RaiseLoadError(CefBrowser browser, CefFrame frame, CefErrorCode errorCode, string failedUrl) => OnLoadError(browser, frame, errorCode, errorCode.ToString(), failedUrl);
    }

    public abstract class CefRenderHandler : CefRefCounted
    {
        protected virtual CefAccessibilityHandler GetAccessibilityHandler() => null;
        protected virtual bool GetRootScreenRect(CefBrowser browser, ref CefRectangle rect) => false;
        protected abstract void GetViewRect(CefBrowser browser, out CefRectangle rect);
        protected virtual bool GetScreenPoint(CefBrowser browser, int viewX, int viewY, ref int screenX, ref int screenY) => false;
        protected virtual bool GetScreenInfo(CefBrowser browser, CefScreenInfo screenInfo) => false;
        protected virtual void OnPopupShow(CefBrowser browser, bool show) { }
        protected virtual void OnPopupSize(CefBrowser browser, CefRectangle rect) { }
        protected abstract void OnPaint(CefBrowser browser, CefPaintElementType type, CefRectangle[] dirtyRects, IntPtr buffer, int width, int height);
        protected virtual void OnAcceleratedPaint(CefBrowser browser, CefPaintElementType type, CefRectangle[] dirtyRects, CefAcceleratedPaintInfo info) { }
        protected virtual bool StartDragging(CefBrowser browser, CefDragData dragData, CefDragOperationsMask allowedOps, int x, int y) => false;
        protected virtual void UpdateDragCursor(CefBrowser browser, CefDragOperationsMask operation) { }
        protected virtual void OnScrollOffsetChanged(CefBrowser browser, double x, double y) { }
        protected virtual void OnImeCompositionRangeChanged(CefBrowser browser, CefRange selectedRange, CefRectangle[] characterBounds) { }
        protected virtual void OnContentSizeChanged(CefBrowser browser, int width, int height) { }
    }

    public abstract class CefAccessibilityHandler : CefRefCounted
    {
    }

    public abstract class CefKeyboardHandler : CefRefCounted
    {
        protected virtual bool OnPreKeyEvent(CefBrowser browser, CefKeyEvent keyEvent, IntPtr os_event, out bool isKeyboardShortcut)
        {
            isKeyboardShortcut = false;
            return false;
        }

        protected virtual bool OnKeyEvent(CefBrowser browser, CefKeyEvent keyEvent, IntPtr osEvent) => false;
    }

    public abstract class CefFocusHandler : CefRefCounted
    {
        protected virtual void OnTakeFocus(CefBrowser browser, bool next) { }
        protected virtual bool OnSetFocus(CefBrowser browser, CefFocusSource source) => false;
        protected virtual void OnGotFocus(CefBrowser browser) { }
    }

    public abstract class CefPermissionHandler : CefRefCounted
    {
        protected virtual bool OnRequestMediaAccessPermission(CefBrowser browser, CefFrame frame, string requestingOrigin, CefMediaAccessPermissionTypes requestedPermissions, CefMediaAccessCallback callback) => false;
        protected virtual bool OnShowPermissionPrompt(CefBrowser browser, ulong promptId, string requestingOrigin, CefPermissionRequestTypes requestedPermissions, CefPermissionPromptCallback callback) => false;
        protected virtual void OnDismissPermissionPrompt(CefBrowser browser, ulong promptId, CefPermissionRequestResult result) { }
    }

    public abstract class CefDragHandler : CefRefCounted
    {
        protected virtual bool OnDragEnter(CefBrowser browser, CefDragData dragData, CefDragOperationsMask mask) => false;
        protected virtual void OnDraggableRegionsChanged(CefBrowser browser, CefFrame frame, CefDraggableRegion[] regions) { }
    }

    public abstract class CefRequestHandler : CefRefCounted
    {
        protected virtual CefResourceRequestHandler GetResourceRequestHandler(CefBrowser browser, CefFrame frame, CefRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling) => null;
        protected virtual void OnRenderProcessTerminated(CefBrowser browser, CefTerminationStatus status, int errorCode, string errorString) { }
        protected virtual void OnProxyRenderProcessTerminated(CefBrowser browser, CefTerminationStatus status, string site_url) { }

        /// <summary>The handler of a navigation's requests.</summary>
        internal CefResourceRequestHandler GetNavigationHandler(CefBrowser browser, CefFrame frame, CefRequest request)
        {
            bool disableDefaultHandling = false;
            return GetResourceRequestHandler(browser, frame, request, true, false, string.Empty, ref disableDefaultHandling);
        }
    }

    public abstract class CefResourceRequestHandler : CefRefCounted
    {
        protected virtual CefCookieAccessFilter GetCookieAccessFilter(CefBrowser browser, CefFrame frame, CefRequest request) => null;
        protected virtual CefReturnValue OnBeforeResourceLoad(CefBrowser browser, CefFrame frame, CefRequest request, CefCallback callback) => CefReturnValue.Continue;
        protected virtual CefResourceHandler GetResourceHandler(CefBrowser browser, CefFrame frame, CefRequest request) => null;

        internal bool Cancels(CefBrowser browser, CefFrame frame, CefRequest request)
            => OnBeforeResourceLoad(browser, frame, request, new CefCallback()) == CefReturnValue.Cancel;

        internal CefResourceHandler GetResourceHandlerInternal(CefBrowser browser, CefFrame frame, CefRequest request) => GetResourceHandler(browser, frame, request);
    }
}
