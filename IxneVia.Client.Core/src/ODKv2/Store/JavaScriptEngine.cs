using Ixnevia.Cef.Browser.Views;
using IxneVia.BL.Interfaces.Web;

namespace IxneVia.Client.Core.ODKv2
{
    /// <summary>
    /// The script side of a store page's browser view, set up before the page's API objects
    /// (IxneviaMarketplace, IxneviaGamesStore) are bound to the view. In this generation the
    /// browser runs the page's scripts and its client hands each call from the page to the API
    /// object of that name, so the engine only takes the view's browser; a view that is no
    /// browser control (or none) leaves it null.
    /// </summary>
    public class JavaScriptEngine
    {
        public IWebBrowser WebBrowser { get; private set; }

        public void Initialize(IBrowserView i_BrowserView)
        {
            WebBrowser = (i_BrowserView as IWebBrowserControl)?.WebBrowser;
        }
    }
}
