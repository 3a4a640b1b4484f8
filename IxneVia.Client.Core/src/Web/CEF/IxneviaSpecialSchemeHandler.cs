/*
 * Hands an absolute URL of a special scheme to the operating system with Process.Start and serves
 * no content, since the response is always aborted.
 */
namespace IxneVia.Client.Core.Web.CEF
{
    using System;
    using System.Diagnostics;
    using Ixnevia.Cef.Browser.Handlers;
    using Xilium.CefGlue;

    internal class IxneviaSpecialSchemeHandler : CefResourceHandlerBase
    {
        protected override void GetResponseHeaders(CefResponse response, out long responseLength, out string i_RedirectUrl)
        {
            responseLength = -1;
            i_RedirectUrl = null;
            response.Error = CefErrorCode.Aborted;
        }

        protected override bool Open(CefRequest request, out bool handleRequest, CefCallback callback)
        {
            callback.Dispose();
            handleRequest = true;

            try
            {
                // Relative, file and UNC URLs are refused, so Process.Start is not given a local
                // or network path, and Open returns false.
                if (!Uri.TryCreate(request.Url, UriKind.Absolute, out var i_Uri) || i_Uri.IsFile || i_Uri.IsUnc)
                {
                    return false;
                }

                Process.Start(i_Uri.AbsoluteUri);
                return true;
            }
            catch
            {
            }

            // Reached only when Process.Start throws.
            return false;
        }
    }
}
