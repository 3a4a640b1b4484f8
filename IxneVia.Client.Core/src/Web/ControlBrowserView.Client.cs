using Ixnevia.Cef.Browser.Views;
using IxneVia.Client.Core.Web;
using Xilium.CefGlue;

namespace IxneVia.Client.Core.Controls
{
    public partial class ControlBrowserView
    {
        protected override CefClient CreateCefClient(IWebBrowser origin = null)
        {
            return new IxneviaCefClient(WebBrowser);
        }
    }
}
