namespace IxneVia.Client.Core.Web.CEF
{
    using System;
    using System.IO;
    using System.Linq;
    using Ixnevia.Cef.Browser.Views;
    using IxneVia.Client.CommonUtils.Helper;
    using Xilium.CefGlue;

    internal class IxneviaFileSystemCefResourceHandler : IxneviaCustomSchemeBaseHandler
    {
        public IxneviaFileSystemCefResourceHandler(bool isRestricted, IWebBrowser webBrwoser) : base(isRestricted, webBrwoser)
        {
        }

        /// <summary>
        /// Maps a ixnevia-fs URL to a local file and opens it only if AllowRestrictedPath accepts
        /// the path; otherwise the request is aborted. An empty path, a missing file, or any
        /// exception returns true with no stream.
        /// </summary>
        protected override bool Open(CefRequest request, out bool handleRequest, CefCallback callback)
        {
            callback.Dispose();
            handleRequest = true;
            SetMimeType(request);
            m_Url = request.Url;
            Uri i_Uri = new Uri(m_Url);

            try
            {
                string i_FilePath = HttpUtility.UrlDecode(m_Url);

                if (string.IsNullOrEmpty(i_FilePath))
                {
                    return true;
                }

                i_FilePath = i_FilePath.Replace("ixnevia-fs://", "").Replace("/", "\\");
                i_FilePath = i_FilePath.First().ToString() + ":" + i_FilePath.Substring(1, i_FilePath.Length - 1);

                if (!File.Exists(i_FilePath))
                {
                    return true;
                }

                // If its the basic scheme ixnevia-fs:// we need to check that it is contained within the permissions for the extension
                if (i_Uri.Scheme.Equals("ixnevia-fs", StringComparison.OrdinalIgnoreCase))
                {
                    if (AllowRestrictedPath(i_FilePath))
                    {
                        // FileShare.Read lets other readers open the file at the same time.
                        m_ResponseStream = new FileStream(i_FilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    }
                    else
                    {
                        _abortRequest = true;
                    }
                }
            }
            catch
            {
            }

            return true;
        }
    }
}
