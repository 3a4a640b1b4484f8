/*
 * Limits parsed message numbers to the range each side accepts before casting them to its enum.
 * The browser side takes 17 through 23 as RendererMessage, and the renderer side takes 0 through
 * 15 as BrowserMessage.
 */
using Xilium.CefGlue;

namespace Ixnevia.Cef.Common.Protocol
{
    public abstract class MessageRouterBrowserBase : MessageRouterBase
    {
        protected abstract bool HandleBrowserMessage(CefBrowser browser, CefFrame frame, CefProcessMessage message, RendererMessage messageType);
        protected override bool OnMessage(CefBrowser browser, CefFrame frame, CefProcessMessage message, int messageType)
        {
            // With the check below, only 17 through 23 reach the cast; for example, 16 and 24 both
            // return false.
            if (messageType >= 24)
            {
                return false;
            }

            if (messageType < 0x0011)
            {
                return false;
            }

            RendererMessage type = (RendererMessage)messageType;

            return HandleBrowserMessage(browser, frame, message, type);
        }
    }

    public abstract class MessageRouterRendererBase : MessageRouterBase
    {
        protected abstract bool HandleRendererMessage(CefBrowser browser, CefFrame frame, CefProcessMessage message, BrowserMessage messageType);
        protected override bool OnMessage(CefBrowser browser, CefFrame frame, CefProcessMessage message, int messageType)
        {
            // Negative values are already rejected by HandleCEFMessage, so 0 through 15 reach the
            // cast.
            if (messageType >= 16)
            {
                return false;
            }

            BrowserMessage type = (BrowserMessage)messageType;

            return HandleRendererMessage(browser, frame, message, type);
        }
    }
}
