/*
 * Declares lookups from CEF browsers, by object or integer id, to IBrowserView instances, plus
 * calls to register and unregister them and access to the main browser.
 */
using Xilium.CefGlue;
using IxneVia.BL.Interfaces.Web;

namespace Ixnevia.Cef
{
    public interface IBrowserViewProvider
    {
        int MainBrowserId { get; }
        IBrowserView MainBrowserView { get; }
        IBrowserView GetBrowserView(int i_BrowserId);
        IBrowserView GetBrowserView(CefBrowser i_Browser);
        void RegisterBrowserView(CefBrowser i_Browser, IBrowserView view);
        void UnregisterBrowserView(CefBrowser i_Browser);
    }
}
