using Ixnevia.Cef.Browser.Views;
using Ixnevia.Cef.Browser.Views.Controls.WPF;
using IxneVia.BL.Interfaces.Web;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.Web;
using Xilium.CefGlue;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// The hidden browser view of an app's background page. Its browser is an app window's
    /// (IxneviaExtensionWindowCefClient, with the app as its extension), and, having no parent
    /// window, it reports the background page window that holds it as its container.
    /// </summary>
    public class ControlBackgroudPage : BackgroundView, IWebBrowserControl
    {
        private readonly Extension m_Extension;
        private readonly IBrowserViewContainer m_Container;

        public ControlBackgroudPage(Extension i_Extension, IBrowserViewContainer i_Container)
        {
            m_Extension = i_Extension;
            m_Container = i_Container;
        }

        IBrowserViewContainer IWebBrowserControl.Container => m_Container;

        protected override CefClient CreateCefClient(IWebBrowser origin = null)
        {
            return new IxneviaExtensionWindowCefClient(WebBrowser, new CefExtensionWindowDelegate(this, m_Extension, null));
        }
    }
}
