/*
 * Supplies neither a cookie access filter nor a resource handler, so requests get CEF's default
 * cookie and network handling.
 */
using Xilium.CefGlue;

namespace Ixnevia.Cef.Browser.Handlers
{
    public class IxneviaBasicResourceRequestHandler : CefResourceRequestHandler
    {
        protected readonly IxneviaBasicCefClient _client;

        public IxneviaBasicResourceRequestHandler(IxneviaBasicCefClient client)
        {
            _client = client;
        }


        /// <summary>
        /// The browser, frame and request wrappers are released at once because none of them is
        /// kept.
        /// </summary>
        protected override CefCookieAccessFilter GetCookieAccessFilter(CefBrowser browser, CefFrame frame, CefRequest request)
        {
            browser.Dispose();
            frame.Dispose();
            request.Dispose();
            return null;
        }

        protected override CefResourceHandler GetResourceHandler(CefBrowser browser, CefFrame frame, CefRequest request)
        {
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

    }
}
