/*
 * Opens a folder URL outside the browser. Open queues an ActionBrowseToUri on the UI dispatcher
 * and returns at once. The response is then aborted with no data, so the page itself shows
 * nothing.
 */
namespace IxneVia.Client.Core.Web.CEF
{
    using System;
    using Ixnevia.Cef.Browser.Handlers;
    using Ixnevia.Cef.Browser.Views;
    using IxneVia.Client.Core.ODKv2;
    using IxneVia.Client.CommonUtils.Logging;
    using Xilium.CefGlue;
    using System.Windows;
    using IxneVia.Client.Core.Actions;
    using IxneVia.Client.CommonUtils.Helper;

    internal class IxneviaFolderCefResourceHandler : CefResourceHandlerBase
    {
        protected override void GetResponseHeaders(CefResponse response, out long responseLength, out string i_RedirectUrl)
        {
            responseLength = -1;
            i_RedirectUrl = null;
            // Aborted so the browser shows no content for the folder link.
            response.Error = CefErrorCode.Aborted;
        }

        protected override bool Read(IntPtr dataOut, int bytesToRead, out int bytesRead, CefResourceReadCallback callback)
        {
            callback.Dispose();
            bytesRead = 0;
            // Reports zero bytes read; no data is served.
            return true;
        }

        protected override bool Open(CefRequest request, out bool handleRequest, CefCallback callback)
        {
            handleRequest = true;
            callback.Dispose();

            try
            {
                // BeginInvoke does not wait, so the URL string is read now and passed as the
                // argument, because request is disposed below before the queued delegate runs.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action<string>((url) =>
                {
                    try
                    {
                        var uri = new Uri(url);
                        new ActionBrowseToUri()
                        {
                            // Host and local path are joined with a colon: for a URL with host c
                            // and path /Users/x/Docs, the action gets c:/Users/x/Docs.
                            URL = $"{uri.Host}:{uri.LocalPath}",
                            OpenInDefaultOSBrowser = true,
                        }.InvokeManual();
                    }
                    catch (Exception e)
                    {
                        // Failures inside the queued delegate are logged here, since they cannot
                        // reach the outer catch.
                        LogHelper.GetLogger()?.LogErrorEx($"error open folder url: '{url}' ", e);
                    }
                }), new object[] { request.Url });
            }
            catch
            {
            }

            request.Dispose();
            return true;
        }
    }
}
