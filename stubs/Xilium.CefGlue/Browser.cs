// Stand-in for the Chromium renderer binding (Xilium.CefGlue): browsers, hosts and frames.
// No renderer stands behind them: a browser keeps its URL, frame, zoom and mute state and hands
// its events to the client's handlers, but draws nothing and runs no script. A navigation runs,
// on the thread that asks for it, through the client's handlers: the request handler, the display
// handler's address, the resource handler of the URL's scheme (else a real request for http and
// https), and the load handler. A browser created with a URL loads it the same way, on the UI
// thread, after the task that created it.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace Xilium.CefGlue
{
    public sealed class CefWindowInfo : IDisposable
    {
        public static CefWindowInfo Create() => new CefWindowInfo();

        public string Name { get; set; }
        public bool Hidden { get; set; }
        public bool WindowlessRenderingEnabled { get; set; }
        public bool SharedTextureEnabled { get; set; }
        public bool ExternalBeginFrameEnabled { get; set; }
        public bool ForceSoftwareCompositor { get; set; }
        public CefRuntimeStyle RuntimeStyle { get; set; }

        public void SetAsChild(IntPtr parentHandle, CefRectangle rect) { }

        public void SetAsPopup(IntPtr parentHandle, string name)
        {
            Name = name;
        }

        public void SetAsWindowless(IntPtr parentHandle, bool transparent)
        {
            WindowlessRenderingEnabled = true;
        }

        public void Dispose() { }
    }

    public sealed class CefBrowserSettings : IDisposable
    {
        public int WindowlessFrameRate { get; set; } = 30;
        public CefColor BackgroundColor { get; set; }
        public bool AllowLocalFileAccess { get; set; }
        public bool DisableOOPIFSConsoleMesssages { get; set; }
        public string BrowserSubprocessPath { get; set; }
        public void Dispose() { }
    }

    public sealed class CefPopupFeatures
    {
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
        public bool IsLoading { get; internal set; }
        public bool CanGoBack => false;
        public bool CanGoForward => false;

        /// <summary>The messages sent to the renderer; no renderer process reads them here.</summary>
        public IReadOnlyList<CefProcessMessage> SentMessages => _sent;

        public CefBrowserHost GetHost() => _host;
        public CefFrame GetMainFrame() => MainFrame;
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
            var client = _host.Client;
            var load = client?.GetLoadHandlerInternal();
            var request = CefRequest.Create();
            request.Url = url;
            request.ResourceType = frame.IsMain ? CefResourceType.MainFrame : CefResourceType.SubFrame;
            load?.RaiseLoadingStateChange(this, true);
            Load(frame, request, client?.GetRequestHandlerInternal()?.GetNavigationHandler(this, frame, request), load);
            load?.RaiseLoadingStateChange(this, false);
        }

        /// <summary>
        /// The request handler may cancel the request (a load error; the frame stays). Else the address
        /// is reported, and the resource handler that the request handler or the scheme's factory gives
        /// answers (a redirect is loaded the same way); with no factory for the scheme, a real request
        /// does. The frame then shows the URL, and the load ends with the answer's status, or in a load
        /// error when the factory refuses, the response fails or no server answers.
        /// </summary>
        private void Load(CefFrame frame, CefRequest request, CefResourceRequestHandler requests, CefLoadHandler load)
        {
            if (requests != null && requests.Cancels(this, frame, request))
            {
                load?.RaiseLoadError(this, frame, CefErrorCode.Aborted, request.Url);
                return;
            }
            _host.Client?.GetDisplayHandlerInternal()?.RaiseAddressChange(this, frame, request.Url);

            int status = 0;
            var error = CefErrorCode.None;
            string redirectUrl = null;
            var handler = requests?.GetResourceHandlerInternal(this, frame, request);
            bool registered = handler != null;
            if (handler == null)
                handler = CefRuntime.CreateResourceHandler(this, frame, request, out registered);
            if (handler != null)
            {
                using (handler)
                {
                    var response = handler.Respond(request, out redirectUrl);
                    status = response.Status;
                    error = response.Error;
                }
            }
            else
            {
                error = registered ? CefErrorCode.Failed : Fetch(request.Url, request.Method, out status, out redirectUrl);
            }
            if (error == CefErrorCode.None && !string.IsNullOrEmpty(redirectUrl))
            {
                request.Url = redirectUrl;
                Load(frame, request, requests, load);
                return;
            }

            frame.Url = request.Url;
            load?.RaiseLoadStart(this, frame);
            if (error == CefErrorCode.None)
                load?.RaiseLoadEnd(this, frame, status);
            else
                load?.RaiseLoadError(this, frame, error, request.Url);
        }

        /// <summary>A real request for an http or https URL: the status its server answers, and the URL its redirects end at (else null).</summary>
        private static CefErrorCode Fetch(string url, string method, out int status, out string redirectUrl)
        {
            status = 0;
            redirectUrl = null;
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                return CefErrorCode.Failed;
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse answered)
            {
                response = answered;
            }
            catch (WebException)
            {
                return CefErrorCode.Failed;
            }
            using (response)
            {
                status = (int)response.StatusCode;
                redirectUrl = response.ResponseUri != uri ? response.ResponseUri.AbsoluteUri : null;
            }
            return CefErrorCode.None;
        }

        public void Dispose() { }
    }

    public sealed class CefBrowserHost : IDisposable
    {
        private CefBrowserHost(CefClient client)
        {
            Client = client;
        }

        internal CefClient Client { get; }
        internal CefBrowser Browser { get; private set; }

        public static CefBrowser CreateBrowserSync(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, string url, CefDictionaryValue extraInfo = null, CefRequestContext requestContext = null)
        {
            var host = new CefBrowserHost(client);
            host.Browser = new CefBrowser(host, url, false);
            client?.GetLifeSpanHandlerInternal()?.RaiseAfterCreated(host.Browser);
            var browser = host.Browser;
            if (!string.IsNullOrEmpty(url))
                CefRuntime.PostTask(CefThreadId.UI, new ActionTask(() => { if (!browser.IsClosed) browser.Navigate(browser.MainFrame, url); }));
            return browser;
        }

        private sealed class ActionTask : CefTask
        {
            private readonly Action _action;
            public ActionTask(Action action) { _action = action; }
            protected override void Execute() => _action();
        }

        public CefBrowser GetBrowser() => Browser;
        public IntPtr GetWindowHandle() => IntPtr.Zero;

        public void CloseBrowser(bool forceClose = false)
        {
            if (Browser == null || Browser.IsClosed) return;
            var lifeSpan = Client?.GetLifeSpanHandlerInternal();
            if (lifeSpan != null && !forceClose && lifeSpan.RaiseDoClose(Browser)) return;
            Browser.IsClosed = true;
            lifeSpan?.RaiseBeforeClose(Browser);
        }

        private double _zoomLevel;
        public double GetZoomLevel() => _zoomLevel;
        public void SetZoomLevel(double level) => _zoomLevel = level;

        private bool _muted;
        public bool IsAudioMuted => _muted;
        public void SetAudioMuted(bool mute) => _muted = mute;

        /// <summary>Mutes all but the pages of the excluded schemes and hosts; with no page here, the whole browser.</summary>
        public void SetAudioMuted(bool mute, string[] excludedSchemes, string[] excludedHosts) => _muted = mute;

        public void SetFocus(bool focus) { }

        public void WasHidden(bool hidden) { }
        public void WasResized() { }
        public void NotifyScreenInfoChanged() { }
        public void NotifyMoveOrResizeStarted() { }
        public void Invalidate(CefPaintElementType type) { }
        public void SetOcclusionEnabled(bool enabled) { }

        public void SendKeyEvent(CefKeyEvent keyEvent) { }
        public void SendMouseClickEvent(CefMouseEvent mouseEvent, CefMouseButtonType type, bool mouseUp, int clickCount) { }
        public void SendMouseMoveEvent(CefMouseEvent mouseEvent, bool mouseLeave) { }
        public void SendMouseWheelEvent(CefMouseEvent mouseEvent, int deltaX, int deltaY) { }

        public void ShowDevTools(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings browserSettings, CefPoint inspectElementAt) { }
        public void CloseDevTools() { }

        public void Dispose() { }
    }

    public sealed class CefRequestContext
    {
    }

    /// <summary>No cookies are kept: nothing here sends or receives them.</summary>
    public sealed class CefCookieManager : IDisposable
    {
        public void Dispose() { }

        private static readonly CefCookieManager s_Global = new CefCookieManager();

        public static CefCookieManager GetGlobal(CefCompletionCallback callback) => s_Global;

        public bool FlushStore(CefCompletionCallback callback) => true;
    }

    public abstract class CefCompletionCallback : CefRefCounted
    {
    }
}
