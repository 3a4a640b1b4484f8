/*
 * Routes a renderer's listener add or remove request to client.OnListenerAddedOrRemoved, splitting
 * the full function name into namespace and method and picking a frame view when a frame URL is
 * given.
 */
using Ixnevia.Cef.Common.Protocol;
using Xilium.CefGlue;
using IxneVia.Client.CommonUtils.Logging;
using Ixnevia.Cef.Browser.Views;

namespace Ixnevia.Cef.Browser.MessgeHandlers
{
    /// <summary>
    /// Handles listener add/remove requests
    /// </summary>
    internal class ListenerAddedMessageHandler : IMessageHandler
    {
        public bool HandleMessage(
            IxneviaBasicCefClient client, CefBrowser browser, CefFrame frame, IWebBrowser browserView, RendererMessage type, CefProcessMessage message)
        {
            // Other message types return false, so they are left unhandled here.
            if (type != RendererMessage.ListenerAdded && type != RendererMessage.ListenerRemoved)
                return false;

            using (var arglist = message.Arguments)
            {
                var callbackId = arglist.GetString(1);
                var frameUrl = arglist.GetString(2);
                // A non-empty frame URL selects a frame view obtained with that URL and the
                // callback id, falling back to the passed-in view.
                var targetView = !string.IsNullOrEmpty(frameUrl) ?
                    (client.GetOrCreateFrameView(frameUrl, callbackId) ?? browserView) : browserView;
                if (targetView == null)
                    return true;

                var functionName = arglist.GetString(0);
                // Split at the last period: "app.events.onChange" gives namespace "app.events" and
                // method "onChange"; a name without a period is dropped.
                var lastPeriodIndex = functionName.LastIndexOf('.');
                if (lastPeriodIndex == -1)
                    return true; 

                var methodName = functionName.Substring(lastPeriodIndex + 1);
                var nameSpace = functionName.Substring(0, functionName.Length - methodName.Length - 1);

                client.OnListenerAddedOrRemoved(targetView, methodName, nameSpace, type == RendererMessage.ListenerAdded);
                return true;
            }
        }
    }
}
