using Ixnevia.Cef;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.ODKv2
{
    /// <summary>
    /// Base of the API objects an app window exposes to its page; the parent window is the app
    /// window (IODKWindow) that hosts the browser view.
    /// </summary>
    public abstract partial class ODKv2APILocalHelper : ODKv2APIHelper<IODKWindow>
    {
        protected ODKv2APILocalHelper(IWebBrowser i_BrowserView, IExtension i_Extension, ODKv2APILocalHelper parent, string propertyName = null)
            : base(i_BrowserView, i_Extension, parent, propertyName)
        {
        }

        protected ODKv2APILocalHelper(IWebBrowser i_BrowserView, IExtension i_Extension)
            : base(i_BrowserView, i_Extension)
        {
        }

        /// <summary>
        /// The older form, for the store, marketplace and promotion pages: a browser view (a WPF
        /// browser control) with no app behind it.
        /// </summary>
        protected ODKv2APILocalHelper(IxneVia.BL.Interfaces.Web.IBrowserView i_BrowserView, string i_AppName)
            : base(((IWebBrowserControl)i_BrowserView).WebBrowser, null)
        {
        }

        /// <summary>The id of the app the page belongs to.</summary>
        protected string UID => Extension?.UID;
    }
}
