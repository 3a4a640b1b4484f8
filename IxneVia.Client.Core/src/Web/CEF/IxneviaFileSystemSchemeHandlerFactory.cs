/*
 * Creates a file-system handler once the base checks pass, handing it the restriction flag and
 * browser CanCreate recorded; no externally_connectable fallback.
 */
namespace IxneVia.Client.Core.Web.CEF
{
    using Xilium.CefGlue;

    internal sealed class IxneviaFileSystemSchemeHandlerFactory : IxneviaCustomSchemeBaseHandlerFactory
    {
        protected override CefResourceHandler InternalCreate(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request)
        {
            try
            {
                return new IxneviaFileSystemCefResourceHandler(_isRestricted, _webBrwoser);
            }
            finally
            {
                // Clears the browser so the factory holds no reference between requests.
                _webBrwoser = null;
            }
        }

        protected override bool AllowAccessFromNoneExtensionWebBrowser => false;
    }
}
