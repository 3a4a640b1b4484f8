using System;
using Ixnevia.Cef.Browser.Handlers;
using IxneVia.Client.Core.Managers;
using Xilium.CefGlue;

namespace IxneVia.Client.Core.Web
{
    /// <summary>
    /// Serves an app's own files, ixnevia-extension://&lt;app uid&gt;/&lt;path&gt;, read through the
    /// app's extension object (which keeps reads inside the app's folder); an unknown app or a
    /// missing file is answered 404. The browser, frame and request are not kept: the factory
    /// disposes them.
    /// </summary>
    internal class IxneviaExtensionCefResourceHandler : CefResourceHandlerBase
    {
        public IxneviaExtensionCefResourceHandler(CefBrowser browser, CefFrame frame, CefRequest request) : base(browser)
        {
        }

        protected override bool Open(CefRequest request, out bool handleRequest, CefCallback callback)
        {
            handleRequest = true;
            callback.Dispose();

            try
            {
                m_Url = request.Url;
                m_Method = request.Method;
                SetMimeType(request);
                HandleStreamHeader(request);

                var url = new Uri(m_Url);
                string relativePath = Uri.UnescapeDataString(url.AbsolutePath).TrimStart('/');
                var extension = AppCenter.Instance?.ExtensionManager?.GetExtension(url.Host);
                m_ResponseStream = extension?.GetResource(relativePath);
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("error opening app resource: " + m_Url, ex);
            }
            return true;
        }
    }
}
