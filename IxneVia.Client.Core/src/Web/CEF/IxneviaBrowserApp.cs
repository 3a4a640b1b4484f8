/*
 * Supplies the CEF app with its browser-process handler, creating one IxneviaBrowserProcessHandler
 * on first request and reusing it afterwards.
 */
using Ixnevia.Cef.Browser;
using Xilium.CefGlue;
using Ixnevia.Cef.Common;

namespace IxneVia.Client.Core.Web.CEF
{
	public class IxneviaBrowserApp : IxneviaBrowserCefApp
	{
		public IxneviaBrowserApp(string[] extraParameters = null) : base(extraParameters)
		{
		}

		protected override CefBrowserProcessHandler GetBrowserProcessHandler()
		{
			return m_BrowserProcessHandler ??
				(m_BrowserProcessHandler = new IxneviaBrowserProcessHandler());
		}
	}
}
