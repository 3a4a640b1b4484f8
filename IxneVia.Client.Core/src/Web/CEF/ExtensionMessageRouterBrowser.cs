/*
 * Extends the base renderer message router with handlers for two extension-window messages:
 * InitializeNewWindow and GetIxneviaMedia.
 */
using IxneVia.Client.Core.Web.CEF.MessgeHandlers;
using Ixnevia.Cef.Browser.Views;
using Xilium.CefGlue;
using Ixnevia.Cef.Browser;
using Ixnevia.Cef.Common.Protocol;

namespace IxneVia.Client.Core.Web.CEF
{
    public class ExtensionMessageRouterBrowser : MessageRouterBrowser
    {
        IxneviaExtensionWindowCefClient CefClient
        {
            get { return (IxneviaExtensionWindowCefClient)_client; }
        }

        public ExtensionMessageRouterBrowser(IxneviaExtensionWindowCefClient cefclient)
            : base(cefclient)
        {
        }

        protected override void RegisterHandlers()
        {
            // The inherited handlers are registered first, so these two entries join the base
            // table instead of replacing it.
            base.RegisterHandlers();
            _messageHandlers.Add(RendererMessage.InitializeNewWindow, new InitializeNewWindowMessageHandler());
            _messageHandlers.Add(RendererMessage.GetIxneviaMedia, new GetIxneviaMediaMessageHandler());
        }
    }
}
