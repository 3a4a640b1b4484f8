/*
 * Creates an IxneviaCefResourceHandler for each request passing the base factory's checks;
 * browsers hosting no extension get no externally_connectable fallback.
 */
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Cef.Common.Protocol;
using IxneVia.Client.BL;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.CommonUtils.Logging;
using Xilium.CefGlue;

namespace IxneVia.Client.Core.Web.CEF
{

    internal sealed class IxneviaSchemeHandlerFactory : IxneviaCustomSchemeBaseHandlerFactory
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        protected override CefResourceHandler InternalCreate(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request)
        {
            // The identifier is read here because the base Create disposes browser in its finally
            // block after this returns.
            return new IxneviaCefResourceHandler(browser.Identifier);
        }

        protected override bool AllowAccessFromNoneExtensionWebBrowser => false;
    }
}
