/*
 * Declares how handlers map a CEF browser or a numeric id to its view and reach the main view,
 * report browser creation and closing, and look up an extension's name and version by id.
 */
using System;
using Xilium.CefGlue;

namespace Ixnevia.Cef.Browser.Views
{
    public interface IBrowserViewProvider
    {
        int MainBrowserId { get; }
        IWebBrowser MainBrowserView { get; }
        IWebBrowser GetBrowserView(int i_BrowserId);
        IWebBrowser GetBrowserView(CefBrowser i_Browser);

        void OnCefBrowserCreated(IWebBrowser Browser);
        void OnCefBrowserClosed(IWebBrowser Browser);
        string GetExtensionName(string extensionId);
        Version GetExtensionVersion(string extensionId);
    }
}
