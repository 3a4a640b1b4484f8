/*
 * Gives the message name as a non-negative decimal integer and passes it to OnMessage. Null
 * messages and names that are empty, not numeric or negative return false.
 */
using Xilium.CefGlue;

namespace Ixnevia.Cef.Common.Protocol
{
    public abstract class  MessageRouterBase
    {
        public bool HandleCEFMessage(CefBrowser browser, CefFrame frame, CefProcessMessage message)
        {
            if (message == null)
            {
                return false;
            }

            var messageName = message.Name;
            if (string.IsNullOrEmpty(messageName))
            {
                return false;
            }

            // For example, name "18" gives 18, while "-1" or "abc" gives false.
            var messageType = -1;
            if (!int.TryParse(messageName, out messageType) || messageType < 0)
            {
                return false;
            }
            return OnMessage(browser, frame, message, messageType);

        }

        protected abstract bool OnMessage(CefBrowser browser, CefFrame frame, CefProcessMessage message, int messageType);
    }
}
