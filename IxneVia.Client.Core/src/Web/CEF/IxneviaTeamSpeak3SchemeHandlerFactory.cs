/*
 * Creates a new TeamSpeak handler per request without checking the frame, disposing the CEF
 * objects first since the handler takes none.
 */
namespace IxneVia.Client.Core.Web.CEF
{
    using Xilium.CefGlue;

    internal class IxneviaTeamSpeak3SchemeHandlerFactory : CefSchemeHandlerFactory
    {
        protected override CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request)
        {
            browser?.Dispose();
            frame?.Dispose();
            request?.Dispose();
            return new IxneviaTeamSpeak3SchemeHandler();
        }
    }
}
