/*
 * Forwards a new renderer's process id and socket id to client.OnRendererInfo for the sending
 * view. Nothing is forwarded once the client is disposed or when no WPF Application with a
 * dispatcher exists; the message counts as handled either way.
 */
using System.Windows;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Cef.Common.Protocol;
using Xilium.CefGlue;
using IxneVia.Client.CommonUtils.Logging;

namespace Ixnevia.Cef.Browser.MessgeHandlers
{
    /// <summary>
    /// handles the initializeNewBrowser rendering message
    /// </summary>
    internal class InitializeNewBrowserRendererMessageHandler : IMessageHandler
    {
        protected static readonly ILogger _logger = LogHelper.GetLogger();

        public bool HandleMessage(IxneviaBasicCefClient client, CefBrowser browser, CefFrame frame, IWebBrowser browserView, RendererMessage type, CefProcessMessage message)
        {
            if (client.Disposed)
                return true;

            if (Application.Current == null || Application.Current.Dispatcher == null)
                return true;

            using (var argList = message.Arguments)
            {
                // Position 0 holds the process id and 1 the socket id.
                var pid = argList.GetInt(0);
                var socketId = argList.GetInt(1);

                client.OnRendererInfo(socketId, pid, browserView);
            }
            return true;
        }
    }
}
