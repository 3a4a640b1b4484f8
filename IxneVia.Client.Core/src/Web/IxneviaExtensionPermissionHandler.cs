/*
 * Answers CEF permission prompts and media requests for extension windows by parsing the
 * requesting origin with CefRuntime.ParseUrl and comparing its scheme. On a match the callback is
 * continued before the result is logged. Otherwise false is returned and the callback is left
 * untouched. Both handlers release the browser, and the media handler also releases the frame, in
 * their finally blocks.
 */
using IxneVia.Client.CommonUtils.Logging;
using Ixnevia.Cef.Browser.Handlers;
using System;
using Xilium.CefGlue;


namespace IxneVia.Client.Core.Web
{
    /// <summary>
    /// Grants prompts and media access only to pages served over the ixnevia-extension scheme;
    /// every other origin is blocked.
    /// </summary>
    class IxneviaExtensionPermissionHandler : IxneviaPermissionBaseHandler
    {
        /// <summary>
        /// The constructor only accepts an IxneviaExtensionWindowCefClient, so this cast matches
        /// the client passed to the base.
        /// </summary>
        private IxneviaExtensionWindowCefClient ExtensionClient => (IxneviaExtensionWindowCefClient)_client;

        public IxneviaExtensionPermissionHandler(IxneviaExtensionWindowCefClient client) : base(client)
        {
            
        }

        protected override bool OnShowPermissionPrompt(CefBrowser browser, ulong promptId, string requestingOrigin, CefPermissionRequestTypes requestedPermissions, CefPermissionPromptCallback callback)
        {
            try
            {
                // The view is used only to put the window name in the log lines.
                var view = ExtensionClient.GetBrowserView(browser);
                // An origin that fails to parse is treated like any other scheme and falls through
                // to the block path.
                if( CefRuntime.ParseUrl(requestingOrigin,out var uri) && uri.Scheme == "ixnevia-extension")
                { //continue all ixnevia-extension protocol requests 
                    callback.Continue(CefPermissionRequestResult.Accept);
                    _logger.LogInfo($"Allow permission to '{requestingOrigin}' ('{view.WindowName}'])");
                    return true;
                }
                _logger.LogInfo($"block permission to '{requestingOrigin}' ('{view.WindowName}')");
            }
            catch(Exception ex)
            {
                _logger.LogErrorEx($"permission error. origin: '{requestingOrigin}')",ex);
            }
            finally
            {
                browser?.Dispose();
            }
            // This is reached both for blocked origins and after an exception.
            return false;
        }

        /// <summary>
        /// The full requested set is granted unchanged for ixnevia-extension origins.
        /// </summary>
        protected override bool OnRequestMediaAccessPermission(CefBrowser browser, CefFrame frame, string requestingOrigin, CefMediaAccessPermissionTypes requestedPermissions, CefMediaAccessCallback callback)
        {
            try
            {
                var view = ExtensionClient.GetBrowserView(browser);
                if (CefRuntime.ParseUrl(requestingOrigin, out var uri) && uri.Scheme == "ixnevia-extension")
                { //continue all ixnevia-extension protocol requests 
                    callback.Continue(requestedPermissions);
                    _logger.LogInfo($"Allow media permission to '{requestingOrigin}' ('{view.WindowName}' [{frame.Url}])");
                    return true;
                }
                _logger.LogInfo($"block media permission to '{requestingOrigin}' ('{view.WindowName}' [{frame.Url}])");

            }
            catch (Exception ex)
            {
                _logger.LogErrorEx($"media permission error. origin: '{requestingOrigin}' [{frame.Url}])",ex);
            }
            finally
            {
                browser?.Dispose();
                frame?.Dispose();
            }
            return false;
        }
    }
}
