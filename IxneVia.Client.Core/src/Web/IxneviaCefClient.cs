namespace IxneVia.Client.Core.Web
{
    using Ixnevia.Cef.Browser;
    using Ixnevia.Cef.Browser.Handlers;
    using Ixnevia.Cef.Browser.Views;
    using Xilium.CefGlue;

    /// <summary>
    /// The client of the program's browser views: it hands CEF the life-span (IxneviaCefLifeSpanHandler), load, request and
    /// drag handlers on top of the basic client's render, display, keyboard and permission
    /// handlers, and routes resource requests through IxneviaResourceRequestHandler.
    /// </summary>
    public partial class IxneviaCefClient : IxneviaBasicCefClient
    {
        private CefLoadHandler _loadHandler;
        private CefRequestHandler _requestHandler;
        private CefDragHandler _dragHandler;

        public IxneviaCefClient(IWebBrowser browserView, ICefClientExtensionWindowDelegate browserWindowDelegate = null) : base(browserView)
        {
            ExtensionWindowDelegate = browserWindowDelegate;
            _permissionHandler = new IxneviaBrowserPermissionHandler(this, browserView.Dispatcher);
        }

        /// <summary>
        /// Set for extension windows; the resource request handler reads the app id, its version
        /// and the unblock rules from it.
        /// </summary>
        public ICefClientExtensionWindowDelegate ExtensionWindowDelegate { get; }

        /// <summary>
        /// Finds the view of a native browser among all live clients; client is the client that
        /// owns it when that is an IxneviaCefClient, else null.
        /// </summary>
        public static IWebBrowser GetWebBrowser(CefBrowser browser, out IxneviaCefClient client)
        {
            client = null;
            if (browser == null)
                return null;

            var basicClient = FindClient(browser.Identifier);
            client = basicClient as IxneviaCefClient;
            return basicClient?.GetBrowserView(browser);
        }

        internal static IxneviaCefClient GetClient(int browserId)
        {
            return FindClient(browserId) as IxneviaCefClient;
        }

        private static IxneviaBasicCefClient FindClient(int browserId)
        {
            lock (_webBrowserClients)
            {
                _webBrowserClients.TryGetValue(browserId, out var basicClient);
                return basicClient;
            }
        }

        protected override CefLifeSpanHandler GetLifeSpanHandler()
        {
            lock (Sync)
            {
                return m_LifeSpanHandler ?? (m_LifeSpanHandler = new IxneviaCefLifeSpanHandler(this));
            }
        }

        protected override CefLoadHandler GetLoadHandler()
        {
            lock (Sync)
            {
                return _loadHandler ?? (_loadHandler = new IxneviaCefLoadHandlerBase(this, MainBrowserView?.Dispatcher));
            }
        }

        protected override CefRequestHandler GetRequestHandler()
        {
            lock (Sync)
            {
                return _requestHandler ?? (_requestHandler = new IxneviaCefRequestHandler(this));
            }
        }

        protected override CefDragHandler GetDragHandler()
        {
            lock (Sync)
            {
                return _dragHandler ?? (_dragHandler = new IxneviaCefDragHandler());
            }
        }

        protected override void ClearHandlers()
        {
            _loadHandler = null;
            _requestHandler = null;
            _dragHandler = null;
            base.ClearHandlers();
        }
    }
}
