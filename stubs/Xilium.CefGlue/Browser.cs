// Stand-in for the Chromium renderer binding (Xilium.CefGlue): browsers, hosts and frames.
// No renderer stands behind them: a browser keeps its URL, frames, zoom and focus state and hands
// its events to the client's handlers, but draws nothing and runs no script.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Xilium.CefGlue
{
    public sealed class CefWindowInfo : IDisposable
    {
        public static CefWindowInfo Create() => new CefWindowInfo();

        public IntPtr ParentHandle { get; set; }
        public IntPtr Handle { get; set; }
        public string Name { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool Hidden { get; set; }
        public bool WindowlessRenderingEnabled { get; set; }
        public bool SharedTextureEnabled { get; set; }
        public bool ExternalBeginFrameEnabled { get; set; }
        public bool ForceSoftwareCompositor { get; set; }
        public bool TransparentPaintingEnabled { get; set; }
        public CefRuntimeStyle RuntimeStyle { get; set; }

        public void SetAsChild(IntPtr parentHandle, CefRectangle rect)
        {
            ParentHandle = parentHandle;
            X = rect.X; Y = rect.Y; Width = rect.Width; Height = rect.Height;
        }

        public void SetAsPopup(IntPtr parentHandle, string name)
        {
            ParentHandle = parentHandle;
            Name = name;
        }

        public void SetAsWindowless(IntPtr parentHandle, bool transparent)
        {
            ParentHandle = parentHandle;
            WindowlessRenderingEnabled = true;
            TransparentPaintingEnabled = transparent;
        }

        public void Dispose() { }
    }

    public sealed class CefBrowserSettings : IDisposable
    {
        public int WindowlessFrameRate { get; set; } = 30;
        public CefColor BackgroundColor { get; set; }
        public string DefaultEncoding { get; set; }
        public bool AllowLocalFileAccess { get; set; }
        public bool DisableOOPIFSConsoleMesssages { get; set; }
        public string BrowserSubprocessPath { get; set; }
        public void Dispose() { }
    }

    public sealed class CefPopupFeatures
    {
        public int? X { get; set; }
        public int? Y { get; set; }
        public int? Width { get; set; }
        public int? Height { get; set; }
        public bool IsPopup { get; set; }
    }

    public sealed class CefFrame : IDisposable
    {
        private static long s_NextId;

        internal CefFrame(CefBrowser browser, string url, bool isMain)
        {
            Browser = browser;
            Url = url;
            IsMain = isMain;
            Identifier = Interlocked.Increment(ref s_NextId).ToString();
        }

        public CefBrowser Browser { get; }
        public string Identifier { get; }
        public string Name { get; set; } = string.Empty;
        public string Url { get; internal set; }
        public bool IsMain { get; }
        public bool IsValid => !Browser.IsClosed;
        public bool IsFocused => IsMain;

        public void LoadUrl(string url) => Browser.Navigate(this, url);

        /// <summary>No renderer runs here: the script is kept as the last one asked for.</summary>
        public void ExecuteJavaScript(string code, string url, int line) => LastScript = code;

        public string LastScript { get; private set; }

        public void SendProcessMessage(CefProcessId target, CefProcessMessage message) => Browser.SendProcessMessage(target, message);

        public void Dispose() { }
    }

    public sealed class CefBrowser : IDisposable
    {
        private static int s_NextId;
        private readonly List<CefProcessMessage> _sent = new List<CefProcessMessage>();

        internal CefBrowser(CefBrowserHost host, string url, bool isPopup)
        {
            Identifier = Interlocked.Increment(ref s_NextId);
            _host = host;
            IsPopup = isPopup;
            MainFrame = new CefFrame(this, url, true);
        }

        private readonly CefBrowserHost _host;
        internal CefFrame MainFrame { get; }
        internal bool IsClosed { get; set; }

        public int Identifier { get; }
        public bool IsPopup { get; }
        public bool IsValid => !IsClosed;
        public bool IsLoading { get; internal set; }
        public bool CanGoBack => false;
        public bool CanGoForward => false;
        public bool HasDocument => MainFrame.Url != null;

        /// <summary>The messages sent to the renderer; no renderer process reads them here.</summary>
        public IReadOnlyList<CefProcessMessage> SentMessages => _sent;

        public CefBrowserHost GetHost() => _host;
        public CefFrame GetMainFrame() => MainFrame;
        public CefFrame GetFocusedFrame() => MainFrame;
        public CefFrame GetFrame(string name) => name == MainFrame.Name ? MainFrame : null;
        public CefFrame GetFrameByIdentifier(string identifier) => identifier == MainFrame.Identifier ? MainFrame : null;
        public bool IsSame(CefBrowser that) => that != null && that.Identifier == Identifier;

        public void GoBack() { }
        public void GoForward() { }
        public void Reload() => Navigate(MainFrame, MainFrame.Url);
        public void ReloadIgnoreCache() => Reload();
        public void StopLoad() => IsLoading = false;

        public void SendProcessMessage(CefProcessId target, CefProcessMessage message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            lock (_sent) _sent.Add(message);
        }

        internal void Navigate(CefFrame frame, string url)
        {
            frame.Url = url;
            var load = _host.Client?.GetLoadHandlerInternal();
            load?.RaiseLoadingStateChange(this, true);
            load?.RaiseLoadStart(this, frame);
            load?.RaiseLoadEnd(this, frame, 200);
            load?.RaiseLoadingStateChange(this, false);
        }

        public void Dispose() { }
    }

    public sealed class CefBrowserHost : IDisposable
    {
        private CefBrowserHost(CefClient client, CefWindowInfo windowInfo)
        {
            Client = client;
            WindowInfo = windowInfo;
        }

        internal CefClient Client { get; }
        internal CefWindowInfo WindowInfo { get; }
        internal CefBrowser Browser { get; private set; }

        public static CefBrowser CreateBrowserSync(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, string url, CefDictionaryValue extraInfo = null, CefRequestContext requestContext = null)
        {
            var host = new CefBrowserHost(client, windowInfo);
            host.Browser = new CefBrowser(host, url, false);
            client?.GetLifeSpanHandlerInternal()?.RaiseAfterCreated(host.Browser);
            return host.Browser;
        }

        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, string url, CefDictionaryValue extraInfo = null, CefRequestContext requestContext = null)
            => CreateBrowserSync(windowInfo, client, settings, url, extraInfo, requestContext);

        public CefBrowser GetBrowser() => Browser;
        public CefClient GetClient() => Client;
        public CefRequestContext GetRequestContext() => CefRequestContext.GetGlobalContext();
        public IntPtr GetWindowHandle() => WindowInfo?.Handle ?? IntPtr.Zero;
        public IntPtr GetOpenerWindowHandle() => IntPtr.Zero;

        public void CloseBrowser(bool forceClose = false)
        {
            if (Browser == null || Browser.IsClosed) return;
            var lifeSpan = Client?.GetLifeSpanHandlerInternal();
            if (lifeSpan != null && !forceClose && lifeSpan.RaiseDoClose(Browser)) return;
            Browser.IsClosed = true;
            lifeSpan?.RaiseBeforeClose(Browser);
        }

        public bool TryCloseBrowser() { CloseBrowser(false); return Browser?.IsClosed ?? true; }

        private double _zoomLevel;
        public double GetZoomLevel() => _zoomLevel;
        public void SetZoomLevel(double level) => _zoomLevel = level;

        private bool _muted;
        public bool IsAudioMuted => _muted;
        public void SetAudioMuted(bool mute) => _muted = mute;

        /// <summary>Mutes all but the pages of the excluded schemes and hosts; with no page here, the whole browser.</summary>
        public void SetAudioMuted(bool mute, string[] excludedSchemes, string[] excludedHosts) => _muted = mute;

        public bool HasFocus { get; private set; }
        public void SetFocus(bool focus) => HasFocus = focus;

        public bool IsHidden { get; private set; }
        public void WasHidden(bool hidden) => IsHidden = hidden;
        public void WasResized() { }
        public void NotifyScreenInfoChanged() { }
        public void NotifyMoveOrResizeStarted() { }
        public void Invalidate(CefPaintElementType type) { }
        public void SetOcclusionEnabled(bool enabled) { }
        public void SetWindowlessFrameRate(int frameRate) { }
        public void SendExternalBeginFrame() { }

        public void SendKeyEvent(CefKeyEvent keyEvent) { }
        public void SendMouseClickEvent(CefMouseEvent mouseEvent, CefMouseButtonType type, bool mouseUp, int clickCount) { }
        public void SendMouseMoveEvent(CefMouseEvent mouseEvent, bool mouseLeave) { }
        public void SendMouseWheelEvent(CefMouseEvent mouseEvent, int deltaX, int deltaY) { }
        public void SendCaptureLostEvent() { }
        public void ImeCommitText(string text, CefRange replacementRange, int relativeCursorPos) { }
        public void ImeCancelComposition() { }

        public void DragTargetDragEnter(CefDragData dragData, CefMouseEvent mouseEvent, CefDragOperationsMask allowedOps) { }
        public void DragTargetDragOver(CefMouseEvent mouseEvent, CefDragOperationsMask allowedOps) { }
        public void DragTargetDragLeave() { }
        public void DragTargetDrop(CefMouseEvent mouseEvent) { }
        public void DragSourceEndedAt(int x, int y, CefDragOperationsMask op) { }
        public void DragSourceSystemDragEnded() { }

        public bool HasDevTools { get; private set; }
        public void ShowDevTools(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings browserSettings, CefPoint inspectElementAt) => HasDevTools = true;
        public void CloseDevTools() => HasDevTools = false;

        public void Dispose() { }
    }

    public sealed class CefRequestContext
    {
        private static readonly CefRequestContext s_Global = new CefRequestContext(null);
        private readonly CefCookieManager _cookies = new CefCookieManager();

        private CefRequestContext(CefRequestContextHandler handler) { Handler = handler; }

        internal CefRequestContextHandler Handler { get; }

        public static CefRequestContext GetGlobalContext() => s_Global;
        public static CefRequestContext CreateContext(CefRequestContext other, CefRequestContextHandler handler) => new CefRequestContext(handler);
        public CefCookieManager GetCookieManager(CefCompletionCallback callback) { callback?.InvokeComplete(); return _cookies; }
        public bool IsGlobal => this == s_Global;
    }

    public abstract class CefRequestContextHandler : CefRefCounted
    {
        protected virtual CefCookieManager GetCookieManager() => null;
    }

    public sealed class CefCookie
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Domain { get; set; }
        public string Path { get; set; }
        public bool Secure { get; set; }
        public bool HttpOnly { get; set; }
        public DateTime? Expires { get; set; }
    }

    /// <summary>Keeps cookies in memory.</summary>
    public sealed class CefCookieManager : IDisposable
    {
        public void Dispose() { }

        private static readonly CefCookieManager s_Global = new CefCookieManager();
        private readonly List<(string Url, CefCookie Cookie)> _cookies = new List<(string, CefCookie)>();

        public static CefCookieManager GetGlobal(CefCompletionCallback callback) { callback?.InvokeComplete(); return s_Global; }

        public bool SetCookie(string url, CefCookie cookie, CefSetCookieCallback callback = null)
        {
            lock (_cookies)
            {
                _cookies.RemoveAll(c => c.Url == url && c.Cookie.Name == cookie.Name);
                _cookies.Add((url, cookie));
            }
            return true;
        }

        public bool DeleteCookies(string url, string cookieName, CefDeleteCookiesCallback callback = null)
        {
            lock (_cookies)
                _cookies.RemoveAll(c => (string.IsNullOrEmpty(url) || c.Url == url) && (string.IsNullOrEmpty(cookieName) || c.Cookie.Name == cookieName));
            return true;
        }

        public bool FlushStore(CefCompletionCallback callback) { callback?.InvokeComplete(); return true; }
    }

    public abstract class CefCompletionCallback : CefRefCounted
    {
        protected abstract void OnComplete();
        internal void InvokeComplete() => OnComplete();
    }

    public abstract class CefSetCookieCallback
    {
        protected abstract void OnComplete(bool success);
    }

    public abstract class CefDeleteCookiesCallback
    {
        protected abstract void OnComplete(int numDeleted);
    }
}
