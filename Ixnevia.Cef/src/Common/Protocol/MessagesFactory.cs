/*
 * Creates process messages named with the decimal enum value, for example "17" for value 17, which
 * is the form MessageRouterBase.HandleCEFMessage parses.
 */
using Xilium.CefGlue;

namespace Ixnevia.Cef.Common.Protocol
{
    public sealed class MessagesFactory
    {
        public static CefProcessMessage CreateBrowserMessage(BrowserMessage type)
        {
            return CefProcessMessage.Create(((int)type).ToString());
        }

        public static CefProcessMessage CreateRendererMessage(RendererMessage type)
        {
            return CefProcessMessage.Create(((int)type).ToString());
        }
    }
}
