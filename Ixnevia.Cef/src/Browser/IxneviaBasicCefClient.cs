/*
 * Binds one Chromium (CefGlue) client to one browser view and supplies the engine with its render,
 * display, keyboard, focus and permission handlers. Incoming process messages go to a message
 * router. Script-to-host function calls run on a ProcessQueue, either a shared background queue or
 * a reference-counted queue per extension host, and NotifyFunctionCallback dispatches each queued
 * item. A static registry maps browser identifiers to clients; OnCefBrowserCreated fills it and
 * RemoveCefClient empties it. Clear has to run while the view is still set, so the registry entry
 * and queue reference can be found through it; afterwards the client reports itself disposed and
 * ignores messages.
 */
using Ixnevia.Cef.Browser.Handlers;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Xilium.CefGlue;
using Ixnevia.Cef.Browser.Views;
using IxneVia.Client.CommonUtils.Helper;

namespace Ixnevia.Cef.Browser
{
    public class IxneviaBasicCefClient : CefClient, Views.IBrowserViewProvider, IDisposable
    {
        /// <summary>
        /// Static, so it is shared by all clients and by the static queue callback.
        /// </summary>
        protected static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        /// <summary>
        /// Registry of live clients keyed by browser identifier, shared by every client;
        /// RemoveCefClient and OnCefBrowserCreated lock it.
        /// </summary>
        protected static Dictionary<int, IxneviaBasicCefClient> _webBrowserClients = new Dictionary<int, IxneviaBasicCefClient>();

        /// <summary>
        /// Guards lazy handler creation, Clear and listener notifications for this instance only;
        /// the per-extension queue table shared by all clients is guarded separately by
        /// _globalSync.
        /// </summary>
        public readonly object Sync = new object();
        /// <summary>
        /// Host part of an ixnevia-extension start URL, or null; it picks the invoker queue this
        /// client uses and is the key into the per-extension table.
        /// </summary>
        private string m_Host;
        /// <summary>
        /// Request identifiers that are allowed once each; AllowFileRequest removes an entry when
        /// it grants it.
        /// </summary>
        protected HashSet<UInt64> _whiteListFileRequest = new HashSet<UInt64>();
        /// <summary>
        /// File URLs that are allowed repeatedly; AllowFileUrl only tests membership and never
        /// removes an entry.
        /// </summary>
        protected HashSet<string> _whiteListFileUrls = new HashSet<string>();

        protected CefRenderHandler m_RenderHandler;
        protected CefLifeSpanHandler m_LifeSpanHandler;
        protected CefDisplayHandler m_DisplayHandler;
        protected CefKeyboardHandler m_KeyboardHandler;
        protected MessageRouterBrowser _messageRouter;
        protected CefFocusHandler _focusHandler;
        protected CefPermissionHandler _permissionHandler;
        /// <summary>
        /// Locks _cefInvokerPerExtension and the reference counts inside it across all clients.
        /// </summary>
        private static object _globalSync = new object();
        /// <summary>
        /// Single queue shared by every client that has no extension host; GetFunctionInvoker
        /// starts it on first use.
        /// </summary>
        private static ProcessQueue<FunctionInvokerData> _backgroundFunctionInvoker = new ProcessQueue<FunctionInvokerData>(NotifyFunctionCallback, 1, "generic CefInvoker");
        /// <summary>
        /// Per-host queues, each with a count of the clients holding it; an entry is removed when
        /// its count drops to zero.
        /// </summary>
        private static Dictionary<string, CefInvokderThreadRef> _cefInvokerPerExtension = new Dictionary<string, CefInvokderThreadRef>();
        /// <summary>
        /// This client's queue, cached once GetFunctionInvoker resolves it; ClearCefInovker sets it
        /// back to null.
        /// </summary>
        private ProcessQueue<FunctionInvokerData> _cefFuncInvoker;

        /// <summary>
        /// Without a view the host stays null, so function calls go to the shared background queue
        /// and GetBrowserView matches no identifier.
        /// </summary>
        public IxneviaBasicCefClient()
        {
            _messageRouter = CreateMessageRouter();
        }

        public IxneviaBasicCefClient(IWebBrowser browserView)
        {
            if (browserView == null)
            {
                throw new ArgumentNullException("i_BrowserView");
            }
            // The view must be set before InitBrowserHost runs, because that method reads its
            // StartUrl.
            MainBrowserView = browserView;
            InitBrowserHost();
            _messageRouter = CreateMessageRouter();
        }

        /// <summary>
        /// Sets m_Host only for ixnevia-extension URLs, so pages on other schemes get a null host
        /// and use the shared background queue. Parse failures are swallowed and leave the host
        /// unset.
        /// </summary>
        protected virtual void InitBrowserHost()
        {
            try
            {
                CefUrlParts urlParts = null;
                var view = MainBrowserView;
                if (view == null || string.IsNullOrEmpty(view.StartUrl) || !CefRuntime.ParseUrl(view.StartUrl, out urlParts) || urlParts == null)
                {
                    return;
                }

                // Example: a start URL of scheme ixnevia-extension with host "abc" sets m_Host to
                // "abc"; a URL with any other scheme leaves it null.
                if (urlParts.Scheme == "ixnevia-extension")
                {
                    m_Host = urlParts.Host;
                }

            }
            catch { }
        }

        protected virtual MessageRouterBrowser CreateMessageRouter()
        {
            return new MessageRouterBrowser(this);
        }
        public IWebBrowser MainBrowserView { get; private set; }

        public string MainUrlHost => m_Host;

        /// <summary>
        /// The fast path reads the field without locking. The lock plus null-coalescing ensures
        /// concurrent first calls create a single handler and all return it. The display and
        /// keyboard getters use the same pattern.
        /// </summary>
        protected override CefRenderHandler GetRenderHandler()
        {
            CefRenderHandler h = m_RenderHandler;
            if (h != null)
                return h;

            lock (Sync)
            {
                m_RenderHandler = m_RenderHandler ?? new IxneviaCefRenderHandler(this);
                h = m_RenderHandler;
            }
            return h;
        }

        protected override CefDisplayHandler GetDisplayHandler()
        {
            var h = m_DisplayHandler;
            if (h == null)
            {
                lock (Sync)
                {
                    m_DisplayHandler = m_DisplayHandler ?? new IxneviaBasicCefDisplayHandler(this);
                    h = m_DisplayHandler;
                }
            }
            return h;
        }

        protected override CefKeyboardHandler GetKeyboardHandler()
        {
            var h = m_KeyboardHandler;
            if (h == null)
            {
                lock (Sync)
                {
                    m_KeyboardHandler = m_KeyboardHandler ?? new IxneviaKeyboardHandler(this);
                    h = m_KeyboardHandler;
                }
            }
            return h;
        }

        protected override CefPermissionHandler GetPermissionHandler()
        {
            // Nothing in this class assigns this field; ClearHandlers resets it to null.
            return _permissionHandler;
        }

        /// <summary>
        /// Null (the engine's own focus handling) until Clear drops the view; then the no-focus
        /// handler, so the dead client cannot take focus from another client's browser.
        /// </summary>
        protected override CefFocusHandler GetFocusHandler()
        {
            return _focusHandler;
        }

        /// <summary>
        /// Always returns true, so the engine treats every message as consumed, even when it is
        /// unhandled or arrives after disposal.
        /// </summary>
        protected override bool OnProcessMessageReceived(CefBrowser browser, CefFrame frame, CefProcessId sourceProcess, CefProcessMessage message)
        {
            // The browser and frame wrappers are disposed when the block exits, so neither may be
            // kept beyond this call.
            using (browser)
            using (frame)
            {
                if (_dispose)
                    return true;


                // The router is null once ClearHandlers has run; messages then fall through to the
                // error log.
                if (_messageRouter != null)
                {
                    if (_messageRouter.HandleCEFMessage(browser, frame, message))
                    {
                        return true;
                    }
                }

                try
                {
                    // Failures while building the log line are swallowed, so the method still
                    // returns true.
                    s_Logger.LogError($"unhandled message: {message.Name}. url:{MainBrowserView?.StartUrl ?? browser.GetMainFrame().Url}");
                }
                catch { }
            }

            return true;
        }

        /// <summary>
        /// One queued script-to-host call: the target object and function, its arguments and object
        /// id, and the view whose NotifyFunctionCallback receives them.
        /// </summary>
        internal class FunctionInvokerData
        {
            public string ObjectName { get; set; }
            public string FuncName { get; set; }
            public string ODKObjectId { get; set; }
            public object[] Args { get; set; }

            public IWebBrowser BrowserView { get; set; }
        }

        /// <summary>
        /// Pairs a per-host queue with the number of clients holding it; the count starts at 1 for
        /// the client that creates it.
        /// </summary>
        private class CefInvokderThreadRef : IDisposable
        {
            public CefInvokderThreadRef(string host)
            {
                // The queue name is the host cut to at most five characters: "abcdefgh" gives
                // "abcde", while "abc" stays "abc".
                Thread = new ProcessQueue<FunctionInvokerData>(NotifyFunctionCallback, 5, host.Length < 5 ? host : host.Substring(0,5));
                Thread.Start();
                RefCount = 1;
            }

            public int RefCount;
            public ProcessQueue<FunctionInvokerData> Thread { get; private set; }

            /// <summary>
            /// Stops and disposes the queue once; a second call finds Thread null and does nothing.
            /// </summary>
            public void Dispose()
            {
                if (Thread == null)
                    return;
                Thread.Stop();
                Thread.Dispose();
                Thread = null;

            }
        }

        internal void OnListenerAddedOrRemoved(IWebBrowser view, string eventName, string eventNameSpace, bool listenerAdded)
        {
            OnEventListenerAddedOrRemoved(view, eventName, eventNameSpace, listenerAdded);
        }
        /// <summary>
        /// Resolves the queue this client's function calls run on. Without a host, it starts the
        /// shared background queue on first use and returns it without caching. With a host, it
        /// reuses the table entry and raises its count, or creates the entry with count 1. It then
        /// subscribes to the view's Disposed event so the reference is released when the view goes
        /// away.
        /// </summary>
        internal ProcessQueue<FunctionInvokerData> GetFunctionInvoker()
        {
            if (_cefFuncInvoker != null)
                return _cefFuncInvoker;

            if (string.IsNullOrEmpty(m_Host))
            {
                if (!_backgroundFunctionInvoker.IsRunning)
                {
                    _backgroundFunctionInvoker.Start();
                }
                return _backgroundFunctionInvoker;
            }

            lock (_globalSync)
            {
                var view = MainBrowserView;
                // A client whose view is already cleared gets null rather than a queue reference
                // it could never release.
                if (view == null)
                {
                    return null;
                }
                CefInvokderThreadRef queueData;
                if (_cefInvokerPerExtension.TryGetValue(m_Host, out queueData))
                {
                    ++queueData.RefCount;
                    _cefFuncInvoker = queueData.Thread;
                }
                else
                {
                    queueData = new CefInvokderThreadRef(m_Host);
                    _cefInvokerPerExtension[m_Host] = queueData;
                    _cefFuncInvoker = queueData.Thread;
                }

                view.Disposed += MainBrowserView_Disposed;
            }

            return _cefFuncInvoker;
        }

        /// <summary>
        /// Has an effect only when the view forbids local file access; when access is allowed, or
        /// there is no view (null counts as allowed), nothing is recorded.
        /// </summary>
        public void AddFileRequestToWhiteList(UInt64 identifier)
        {
            if (MainBrowserView?.AllowLocalFileAccess ?? true)
            {
                return;
            }

            _whiteListFileRequest.Add(identifier);
        }

        public void AddFileRequestToWhiteList(string fileUrl)
        {
            _whiteListFileUrls.Add(fileUrl);
        }

        public bool AllowFileUrl(string url)
        {
            return _whiteListFileUrls.Contains(url);
        }

        /// <summary>
        /// Grants each identifier at most once: Remove returns true and deletes the entry, so a
        /// second request with the same identifier is refused.
        /// </summary>
        public bool AllowFileRequest(UInt64 identifier)
        {
            return _whiteListFileRequest.Remove(identifier);
        }

        /// <summary>
        /// Unsubscribes first so the handler runs once per view, then releases the queue reference
        /// under Sync, taking the locks in the same order as Clear (Sync, then _globalSync).
        /// </summary>
        private void MainBrowserView_Disposed(object sender, EventArgs e)
        {
            ((IWebBrowser)sender).Disposed -= MainBrowserView_Disposed;
            lock (Sync)
            {
                ClearCefInovker();
            }

        }
        /// <summary>
        /// Releases this client's reference to its per-host queue, but only while the cached queue
        /// is still the table's queue for m_Host. When the count reaches zero, the queue is
        /// stopped, disposed and removed from the table. A second call returns early because
        /// _cefFuncInvoker is already null.
        /// </summary>
        private void ClearCefInovker()
        {
            lock (_globalSync)
            {
                var view = MainBrowserView;
                if (view != null)
                {
                    // Unsubscribing here covers the Clear path too, where the view is still alive
                    // and its Disposed event would otherwise call back into a cleared client.
                    view.Disposed -= MainBrowserView_Disposed;
                }

                if (_cefFuncInvoker == null)
                    return;

                CefInvokderThreadRef queueData;
                if (_cefInvokerPerExtension.TryGetValue(m_Host, out queueData))
                {
                    if (queueData.Thread != _cefFuncInvoker)
                        return;
                    --queueData.RefCount;
                    _cefFuncInvoker = null;

                    if (queueData.RefCount == 0)
                    {
                        queueData.Dispose();
                        _cefInvokerPerExtension.Remove(m_Host);
                    }
                }
            }
        }

        /// <summary>
        /// Removes this client from the static registry: first by the view's current identifier,
        /// otherwise by looking for the entry whose value is this client. Any exception is logged
        /// and swallowed.
        /// </summary>
        private void RemoveCefClient()
        {
            try
            {
                var view = MainBrowserView;
                if (view == null)
                {
                    return;

                }
                lock (_webBrowserClients)
                {
                    if (_webBrowserClients.Count == 0)
                        return;

                    if (_webBrowserClients.Remove(view.Identifier))
                        return;

                    // find the identifier from this instance
                    KeyValuePair<int, IxneviaBasicCefClient> purgeIdentifier = _webBrowserClients.FirstOrDefault(x => x.Value == this);

                    _webBrowserClients.Remove(purgeIdentifier.Key);
                }
            }
            catch (Exception err)
            {

                try
                {
                    s_Logger.LogErrorEx("Remove webBrwoser error " + (MainBrowserView?.StartUrl), err);
                }
                catch { }
            }
        }

        /// <summary>
        /// Every path clears the view and marks the client disposed; handlers are dropped and the
        /// base disposal runs only when disposing is false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Clear(false);
            _dispose = true;
            if (!disposing)
            {
                ClearHandlers();
                _focusHandler = null;
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Inside the lock the order matters: RemoveCefClient and ClearCefInovker both read
        /// MainBrowserView, so the view is nulled only after they run. viewDisposing affects only
        /// the focus handler.
        /// </summary>
        public void Clear(bool viewDisposing = false)
        {
            lock (Sync)
            {
                if (viewDisposing && _focusHandler == null)
                {
                    // if we didn't set this handler yet - a non focus handler to make sure the old dead client won't can focus an existing browser
                    // waiting for a new client to gain focus [this avoids focus stealing between clients]
                    _focusHandler = new NoFocusHandler();
                }

                RemoveCefClient();
                ClearCefInovker();
                
                MainBrowserView = null;
                _dispose = true;
            }
        }
        /// <summary>
        /// Drops LocalVideoLoaded subscribers first, so a disposed client raises no further
        /// notification.
        /// </summary>
        public virtual void Dispose()
        {
            LocalVideoLoaded = null;
            Dispose(true);
        }

        /// <summary>
        /// Gives -1 when there is no view, the same value OnCefBrowserCreated treats as an
        /// unassigned identifier.
        /// </summary>
        public int MainBrowserId => MainBrowserView?.Identifier ?? -1;

        public IWebBrowser GetBrowserView(CefBrowser i_Browser)
        {
            if (i_Browser == null)
            {
                return null;
            }

            return GetBrowserView(i_Browser.Identifier);
        }
        /// <summary>
        /// Returns the main view only when the identifier matches and the client is not disposed;
        /// any other identifier gives null.
        /// </summary>
        public IWebBrowser GetBrowserView(Int32 i_BrowserId)
        {
            if (_dispose)
                return null;

            var browserView = MainBrowserView;
            if (browserView == null || browserView.Identifier != i_BrowserId)
                return null;

            return browserView;

        }
        /// <summary>
        /// Registers this client under the browser's identifier and skips -1. For a duplicate
        /// identifier the first client is kept and the clash is logged. Exceptions are swallowed.
        /// </summary>
        public void OnCefBrowserCreated(IWebBrowser browser)
        {
            if (browser == null)
                return;
            try
            {
                if (browser.Identifier == -1)
                    return;

                lock (_webBrowserClients)
                {
                    if (_webBrowserClients.ContainsKey(browser.Identifier))
                    {
                        s_Logger.LogError("Duplicate browser for cef client {0} and {1}", _webBrowserClients[browser.Identifier].MainBrowserView?.StartUrl ?? "", browser.StartUrl);
                        return;
                    }
                    _webBrowserClients[browser.Identifier] = this;
                }
            }
            catch { }
        }

        /// <summary>
        /// Only the main view's closure unregisters the client; the view and queue reference stay
        /// until Clear.
        /// </summary>
        public void OnCefBrowserClosed(IWebBrowser browser)
        {
            if (browser == MainBrowserView)
            {
                RemoveCefClient();
                return;
            }
        }

        /// <summary>
        /// This class returns null for extension version and name; derived clients can override
        /// both.
        /// </summary>
        public virtual System.Version GetExtensionVersion(string extensionId)
        {
            return null;
        }

        public virtual string GetExtensionName(string extensionId)
        {
            return null;
        }

        /// <summary>
        /// Forwards the change only to concrete WebBrowser views and ignores other kinds; holding
        /// Sync makes notifications from different threads reach the view one at a time.
        /// </summary>
        protected void OnEventListenerAddedOrRemoved(IWebBrowser view, string eventName, string eventNamespace, bool add)
        {

            lock (Sync)
            {
                try
                {
                    var v = view as WebBrowser;
                    if (v == null)
                    {
                        return;
                    }
                    v.NotifyEventListernerChanged(eventNamespace, eventName, add);
                }
                catch (Exception error)
                {
                    s_Logger.LogError(string.Format("Error invoking listener changed [add:{3}] [{0}]: '{1}.{2}", view == null ? (MainBrowserView?.StartUrl ?? "unknown") : view.StartUrl, eventNamespace, eventName, add), error);
                }
            }
        }

        public virtual object DecodeSpecialString(string i_Str)
        {
            return null;
        }

        /// <summary>
        /// Disposes and nulls the router; the render, display and keyboard getters will create
        /// fresh handlers if the engine asks again.
        /// </summary>
        protected virtual void ClearHandlers()
        {
            m_LifeSpanHandler = null;
            m_DisplayHandler = null;
            m_KeyboardHandler = null;
            m_RenderHandler = null;
            _permissionHandler = null;
            _messageRouter?.Dispose();
            _messageRouter = null;
        }

        protected virtual IWebBrowser GetOrCreateFrameBrowserView(string host, string iframeUrl, string frameId, Int32 pid)
        {
            return null;
        }

        protected virtual void HostedFrameDestroyed(string frameId, string iframeUrl)
        {

        }
        protected virtual void OnRenderInfoUpdated(Int32 browserId, Int32 processId, IWebBrowser browserView)
        {
        }

        public IWebBrowser GetOrCreateFrameView(string host, string iframeUrl, string frameId, int pid)
        {
            return GetOrCreateFrameBrowserView(host, iframeUrl, frameId, pid);
        }

        /// <summary>
        /// An empty URL maps to the main view. Otherwise the host comes from the parsed URL; a
        /// parse failure leaves it empty, and the process id passed on is 0.
        /// </summary>
        public IWebBrowser GetOrCreateFrameView(string iframeUrl, string frameId)
        {
            if (string.IsNullOrEmpty(iframeUrl))
            {
                return MainBrowserView;
            }
            string host = string.Empty;
            try
            {
                CefUrlParts urlParts;
                CefRuntime.ParseUrl(iframeUrl, out urlParts);
                host = urlParts.Host;
            }
            catch { }

            return GetOrCreateFrameBrowserView(host, iframeUrl, frameId,0);
        }

        public virtual IWebBrowser GetFrameBrowserView(string frameId)
        {
            return MainBrowserView;
        }

        public bool Disposed
        {
            get
            {
                return _dispose;
            }
        }
        internal void OnHostedFrameDestroyed(string frameId, string iframeUrl)
        {
            HostedFrameDestroyed(frameId, iframeUrl);
        }

        /// <summary>
        /// Reports the failure in the page console and does nothing without a view; object "o",
        /// function "f" and reason "r" give the script console.error('Failed to execute o.f: r').
        /// </summary>
        internal static void SendFailToInvokeMethodMessage(IWebBrowser browserView, string objectName, string functionName, string reason)
        {
            if (browserView == null)
                return;
            browserView.ExecuteJavaScript(string.Format("console.error('Failed to execute {0}.{1}: {2}')", objectName, functionName, reason), "", 0);
        }

        internal void OnRendererInfo(int browserId, int processId, IWebBrowser browserView)
        {
            OnRenderInfoUpdated(browserId,processId, browserView);
        }

        protected bool _dispose;
        public bool ShouldNotifyVideoLoaded { get; set; }
        /// <summary>
        /// Worker callback for every invoker queue, shared or per-host. Items for a missing or
        /// disposed view are dropped; other items go to the WebBrowser view. Exceptions are caught
        /// and logged as critical, so none escapes to the queue.
        /// </summary>
        private static void NotifyFunctionCallback(FunctionInvokerData data)
        {
            try
            {
                if (data.BrowserView != null && !data.BrowserView.IsDisposed)
                {
                    if (LogHelper.LogVerboseEnabled)
                    {
                        s_Logger.LogVerbose($"NotifyFunctionCallback [{data.BrowserView.StartUrl}]: {data.ObjectName}, {data.FuncName}");
                    }
                    ((WebBrowser)data.BrowserView).NotifyFunctionCallback(
                    data.ObjectName,
                    data.FuncName,
                    data.Args,
                    data.ODKObjectId);
                }
            }
            catch (Exception error)
            {
                s_Logger.LogCriticalEx(string.Format("Error invoking function [{0}]: '{1}.{2}", data.BrowserView.StartUrl, data.ObjectName, data.FuncName), error);
            }
        }
        /// <summary>
        /// Notify localvideoLoaded
        /// This action can only be called once per one browserview creation. Ever
        /// </summary>
        public void NotifyLocalVideoLoaded()
        {
            if (!ShouldNotifyVideoLoaded)
                return;

            // Subscribers are invoked, then cleared together with the flag, so a second call does
            // nothing until ShouldNotifyVideoLoaded is set again.
            LocalVideoLoaded?.Invoke(this, EventArgs.Empty);
            LocalVideoLoaded = null;
            ShouldNotifyVideoLoaded = false;
        }

        public event EventHandler LocalVideoLoaded;

    }
}
