/*
 * Declines every permission request by returning false, which leaves the decision to CEF's default
 * behaviour. Each override releases the browser wrapper it receives (and, for media access, the
 * frame) and never uses a supplied callback.
 */
using IxneVia.Client.CommonUtils.Logging;
using Ixnevia.Cef.Browser.Views;
using Xilium.CefGlue;

namespace Ixnevia.Cef.Browser.Handlers
{
    public class IxneviaPermissionBaseHandler : CefPermissionHandler
    {
        protected readonly IBrowserViewProvider _client;
        protected static readonly ILogger _logger = LogHelper.GetLogger();

        public IxneviaPermissionBaseHandler(IBrowserViewProvider client)
        {
            _client = client;
        }

        protected override void OnDismissPermissionPrompt(CefBrowser browser, ulong promptId, CefPermissionRequestResult result)
        {
            browser?.Dispose();
        }
        protected override bool OnRequestMediaAccessPermission(CefBrowser browser, CefFrame frame, string requestingOrigin, CefMediaAccessPermissionTypes requestedPermissions, CefMediaAccessCallback callback)
        {
            browser?.Dispose();
            frame?.Dispose();
            return false;
        }

        /// <summary>
        /// Returning false means no custom prompt is shown and the request is not answered here.
        /// </summary>
        protected override bool OnShowPermissionPrompt(CefBrowser browsr,
            ulong promptId, string requestingOrigin, CefPermissionRequestTypes requestedPermissions, CefPermissionPromptCallback callback)
        {
            browsr?.Dispose();
            return false;
        }
    }
}
