/*
 * Gives each request for this scheme a new IxneviaExtensionCefResourceHandler, and allows this
 * even from browsers that host no extension.
 */
using Ixnevia.Cef.Browser.Handlers;
using Xilium.CefGlue;
using IxneVia.Client.Core.Web.CEF;

namespace IxneVia.Client.Core.Web
{
	internal sealed class IxneviaExtensionSchemeHandlerFactory : IxneviaCustomSchemeBaseHandlerFactory
	{
		protected override CefResourceHandler InternalCreate(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request)
		{
			return new IxneviaExtensionCefResourceHandler(browser, frame, request);
		}

		protected override bool AllowAccessFromNoneExtensionWebBrowser
		{
			get
			{
				return true;
			}
		}
	}
}
