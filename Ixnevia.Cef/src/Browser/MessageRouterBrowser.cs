/*
 * Dispatches renderer-to-browser process messages by RendererMessage type to handlers kept in a
 * dictionary, and handles HostedFrameDestroyed itself. HandleCEFMessage in the base classes checks
 * and parses the message name before HandleBrowserMessage looks up a handler. Each handler gets
 * the client and the client's main browser view. Dispose clears the dictionary, after which every
 * message is reported as unhandled.
 */
using System;
using System.Collections.Generic;
using Ixnevia.Cef.Browser.MessgeHandlers;
using Ixnevia.Cef.Common.Protocol;
using Ixnevia.Cef.Browser.Views;
using Xilium.CefGlue;
using IxneVia.Client.CommonUtils.Logging;

namespace Ixnevia.Cef.Browser
{
    public class MessageRouterBrowser : MessageRouterBrowserBase, IMessageHandler, IDisposable
    {
        private static readonly ILogger _logger = LogHelper.GetLogger(false);

        protected readonly IxneviaBasicCefClient _client;
        protected Dictionary<RendererMessage, IMessageHandler> _messageHandlers = new Dictionary<RendererMessage, IMessageHandler>();

        public MessageRouterBrowser(IxneviaBasicCefClient client)
        {
            _client = client;
            RegisterHandlers();
        }

        /// <summary>
        /// Runs from the base constructor, before any derived constructor body. Dictionary.Add
        /// throws if an override registers a type that is already present.
        /// </summary>
        protected virtual void RegisterHandlers()
        {
            _messageHandlers.Add(RendererMessage.FunctionCallback, new ExecuteFunctionHandler(_client));
            _messageHandlers.Add(RendererMessage.HostedFrameDestroyed, this);
            _messageHandlers.Add(RendererMessage.InitializeNewBrowserTabCallback, new InitializeNewBrowserRendererMessageHandler());
            // One instance handles both the added and the removed message types.
            var lah = new ListenerAddedMessageHandler();
            _messageHandlers.Add(RendererMessage.ListenerAdded, lah);
            _messageHandlers.Add(RendererMessage.ListenerRemoved, lah);
        }

        protected override bool HandleBrowserMessage(CefBrowser browser, CefFrame frame, CefProcessMessage message, RendererMessage messageType)
        {
            // Message types with no registered handler return false, so the caller treats them as
            // unhandled.
            if (!_messageHandlers.TryGetValue(messageType, out var handler))
            {
                return false;
            }

            try
            {
                // If the handler throws, the error is logged with the view's start URL, or the
                // client's main URL host when there is no view. The message still counts as
                // handled.
                return handler.HandleMessage(_client, browser, frame, _client.MainBrowserView, messageType, message);
            }
            catch (Exception exception)
            {
                var bv = _client.MainBrowserView;
                _logger.LogErrorEx($"Handle renderer message |{messageType.ToString()}| error ({bv?.StartUrl ?? _client.MainUrlHost})", exception);
            }

            return true;
        }

        public void Dispose()
        {
            _messageHandlers.Clear();
        }

        public bool HandleMessage(IxneviaBasicCefClient client, CefBrowser browser,
                                    CefFrame frame, IWebBrowser browserView,
                                    RendererMessage type, CefProcessMessage message)
        {
            switch (type)
            {
                case RendererMessage.HostedFrameDestroyed:
                    {
                        OnHostedFrameDestroyed(client, message);
                        return true;
                    }

                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Argument 0 holds the parent frame id and argument 1 holds the destroyed frame id. The
        /// argument list is disposed when the block ends.
        /// </summary>
        private void OnHostedFrameDestroyed(IxneviaBasicCefClient client, CefProcessMessage message)
        {
            using (var arguments = message.Arguments)
            {
                var parentFrameId = arguments.GetString(0);
                var destroyedFrameId = arguments.GetString(1);

                client.OnHostedFrameDestroyed(parentFrameId, destroyedFrameId);
            }
        }
    }
}
