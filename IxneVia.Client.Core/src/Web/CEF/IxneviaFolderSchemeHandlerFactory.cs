/*
 * Creates a new folder handler for each request that passes the base factory's checks, with no
 * externally_connectable fallback for browsers hosting no extension.
 */
namespace IxneVia.Client.Core.Web.CEF
{
    using Xilium.CefGlue;

    internal sealed class IxneviaFolderSchemeHandlerFactory : IxneviaCustomSchemeBaseHandlerFactory
    {
        protected override CefResourceHandler InternalCreate(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request)
        {
            return new IxneviaFolderCefResourceHandler();
        }

        protected override bool AllowAccessFromNoneExtensionWebBrowser => false;
    }
}
