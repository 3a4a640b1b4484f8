/*
 * Extends the CEF client for extension windows with a cache of ExtensionIFrameWebView objects
 * keyed by frame id. GetOrCreateFrameBrowserView reuses a cached view while its start URL matches
 * and otherwise disposes and replaces it. GetFrameBrowserView serves from the same cache before
 * the base lookup. Entries leave the cache when a hosted frame is destroyed with a matching URL,
 * when a view raises Disposed, or when ClearHandlers disposes them all. The client also installs
 * the extension permission handler and message router, and sends each extension's hosted-app
 * permissions to the main view once per UID.
 */
namespace IxneVia.Client.Core.Web
{
    using System.Collections.Generic;
    using System.Linq;
    using Ixnevia.Cef.Browser;
    using Ixnevia.Cef.Browser.Views;
    using IxneVia.Client.Core.Managers;
    using IxneVia.Client.Core.ODKv2.Permissions;
    using IxneVia.Client.Core.Web.CEF;
    using Xilium.CefGlue;

    public class IxneviaExtensionWindowCefClient : IxneviaCefClient
    {
        #region Private Fields
        /// <summary>
        /// UIDs already reported. Entries are never removed, so an extension is reported at most
        /// once per client.
        /// </summary>
        private HashSet<string> _hostedApp = new HashSet<string>();
        private Dictionary<string, ExtensionIFrameWebView> _extensions_iframes = new Dictionary<string, ExtensionIFrameWebView>();
        #endregion

        public IxneviaExtensionWindowCefClient(IWebBrowser browserView, ICefClientExtensionWindowDelegate browserWindowDelegate = null) : base(browserView, browserWindowDelegate)
        {
            _permissionHandler = new IxneviaExtensionPermissionHandler(this);
        }

        #region Public Methods
        public override IWebBrowser GetFrameBrowserView(string frameId)
        {
            // A missing or null entry falls back to the base client's lookup.
            if ((_extensions_iframes.TryGetValue(frameId, out var i_ExtensionIFrameWebView) && i_ExtensionIFrameWebView != null))
            {
                return i_ExtensionIFrameWebView;
            }

            return base.GetFrameBrowserView(frameId);
        }
        #endregion

        protected override MessageRouterBrowser CreateMessageRouter()
        {
            return new ExtensionMessageRouterBrowser(this);
        }

        #region Protected Overridden Methods
        protected override IWebBrowser GetOrCreateFrameBrowserView(string host, string iframeUrl, string frameId, int pid)
        {
            // A cached view is kept only if its start URL equals the iframe URL exactly. For frame
            // f1 cached with page A and a request for page B, the old view is disposed and a new
            // one is made.
            if (!_extensions_iframes.TryGetValue(frameId, out var i_BrowserView) || i_BrowserView.StartUrl != iframeUrl)
            {
                if (i_BrowserView != null)
                {
                    i_BrowserView.Dispose();
                    _extensions_iframes.Remove(frameId);
                    i_BrowserView = null;
                }
            }

            if (i_BrowserView == null)
            {
                i_BrowserView = new ExtensionIFrameWebView(MainBrowserView, iframeUrl, host, frameId, pid);
                // Lets a view disposed elsewhere drop out of the cache on its own.
                i_BrowserView.Disposed += ExtensionIframe_Disposed;
                _extensions_iframes[frameId] = i_BrowserView;
            }


            return i_BrowserView;
        }

        protected override void HostedFrameDestroyed(string frameId, string iframeUrl)
        {
            if (!_extensions_iframes.TryGetValue(frameId, out var i_IFrameBrowserView))
            {
                return;
            }

            if (i_IFrameBrowserView != null)
            {
                // Case-insensitive substring test: a destroyed URL made of the start URL plus a
                // query string still matches, while any other URL leaves the entry in place.
                if (!iframeUrl.ToLower().Contains(i_IFrameBrowserView.StartUrl.ToLower()))
                {
                    return;
                }

                // Unsubscribed first so the Disposed handler does not also touch the cache for
                // this entry.
                i_IFrameBrowserView.Disposed -= ExtensionIframe_Disposed;
                i_IFrameBrowserView.Dispose();
            }

            _extensions_iframes.Remove(frameId);
        }

        protected override void ClearHandlers()
        {
            _extensions_iframes.ForEach(x=> { x.Value.Dispose(); });
            _extensions_iframes.Clear();
            // The cached views are disposed and cleared before the base client releases its own
            // handlers.
            base.ClearHandlers();
        }

        internal void ReportExtensionRendererHostedAppPermissions(Ixnevia.Extensions.IExtensionData ext)
        {
            IWebBrowser i_MainBrowserView = MainBrowserView;

            if (ext == null || i_MainBrowserView == null || _hostedApp.Contains(((Ixnevia.Extensions.IInternalExtensionData)ext).UID))
            {
                return;
            }

            // Recorded before the message is built, so a failure while sending still marks the UID
            // as reported.
            _hostedApp.Add(((Ixnevia.Extensions.IInternalExtensionData)ext).UID);
            bool isInternalIxneviaApi = ApiPermissionsHelper.AllowIxneviaInternalApi(ext);

            using (CefProcessMessage i_ExtensionHostedWebAppPermissions = Ixnevia.Cef.Common.Protocol.MessagesFactory.CreateBrowserMessage(Ixnevia.Cef.Common.Protocol.BrowserMessage.ExtensionHostedWebAppPermissions))
            {
                using (CefListValue i_Arguments = i_ExtensionHostedWebAppPermissions.Arguments)
                {
                    // Argument order: 0 is the UID, 1 is whether the internal API is allowed, and
                    // 2 is the permissions value.
                    i_Arguments.SetString(0, ((Ixnevia.Extensions.IInternalExtensionData)ext).UID);
                    i_Arguments.SetBool(1, isInternalIxneviaApi);
                    i_Arguments.SetInt(2, ext.Permissions);
                    i_MainBrowserView.SendProcessMessage(i_ExtensionHostedWebAppPermissions, "");
                }
            }
        }
        #endregion

        private void ExtensionIframe_Disposed(object sender, System.EventArgs e)
        {
            if (!(sender is ExtensionIFrameWebView i_ExtensionIframe))
            {
                return;
            }

            // Remove from cache
            _extensions_iframes.Remove(i_ExtensionIframe.FrameId);
        }
    }
}
