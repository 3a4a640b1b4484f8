/*
 * Declares one method that takes a renderer process message with its client, browser, frame, view
 * and RendererMessage type, and returns a bool.
 */
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Cef.Common.Protocol;
using Xilium.CefGlue;

namespace Ixnevia.Cef.Browser.MessgeHandlers
{
    public interface IMessageHandler
    {
        bool HandleMessage(IxneviaBasicCefClient client, CefBrowser browser, CefFrame frame, IWebBrowser browserView, RendererMessage type, CefProcessMessage message);
    }
}
