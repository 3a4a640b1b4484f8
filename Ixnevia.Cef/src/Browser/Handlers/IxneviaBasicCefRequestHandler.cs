/*
 * Base for request handlers, constructible only by subclasses. It forwards render process
 * termination events to the browser's view and gives CEF one shared
 * IxneviaBasicResourceRequestHandler for every request. Views are looked up through the client,
 * and exceptions from the view are swallowed.
 */
using Ixnevia.Cef.Browser.Views;
using IxneVia.Client.CommonUtils.Logging;
using Xilium.CefGlue;

namespace Ixnevia.Cef.Browser.Handlers
{
    public class IxneviaBasicCefRequestHandler : CefRequestHandler
    {
        protected readonly IxneviaBasicCefClient _client;
        private readonly IxneviaBasicResourceRequestHandler _resourceHandler;

        protected IxneviaBasicCefRequestHandler(IxneviaBasicCefClient client)
        {
            _client = client;
            // Created once per request handler and returned for every request, whatever the frame,
            // navigation or download flags.
            _resourceHandler = new IxneviaBasicResourceRequestHandler(client);
        }

        protected override void OnRenderProcessTerminated(CefBrowser browser, CefTerminationStatus status, int errorCode, string errorString)
        {
            try
            {
                (_client.GetBrowserView(browser) as WebBrowser)?.RenderProcessTerminated(status);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The view gets true for any status other than the zero-valued CefTerminationStatus
        /// member; site_url is not used.
        /// </summary>
        protected override void OnProxyRenderProcessTerminated(CefBrowser browser, CefTerminationStatus status, string site_url)
        {
            try
            {
                (_client.GetBrowserView(browser) as WebBrowser)?.OnProxyRenderProcessTerminated((uint)status != 0);
            }
            catch
            {
            }
        }

        protected override CefResourceRequestHandler GetResourceRequestHandler(CefBrowser browser, CefFrame frame, CefRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            return _resourceHandler;
        }
    }
}
