namespace IxneVia.Client.Core.Web.CEF
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Ixnevia.Cef.Browser.Handlers;
    using IxneVia.Client.Core.Web.CEF.Handlers.IxneviaResourceHandlers;
    using Xilium.CefGlue;

    /// <summary>
    /// Serves ixnevia:// requests: the URL host picks the host handler that opens the response
    /// stream (or a redirect); an unknown host, or a handler that fails, aborts the request.
    /// </summary>
    public class IxneviaCefResourceHandler : CefResourceHandlerBase
    {
        private static readonly Dictionary<string, IIxneviaResourceHandler> s_Handlers = new IIxneviaResourceHandler[]
        {
            new IxneviaAppUrlHandler(),
            new IxneviaExtensionResourcesResourceHandler(),
            new IxneviaExtractIconURLHandler(),
            new IxneviaGameResourceHandler(),
            new IxneviaMediaUrlResourceHandler(),
            new IxneviaStoreResourceResourceHandler(),
        }.ToDictionary(x => x.Host, StringComparer.OrdinalIgnoreCase);

        private readonly int _browserId;

        public IxneviaCefResourceHandler(int browserId)
        {
            _browserId = browserId;
        }

        public string MimeType
        {
            get { return m_MimeType; }
            set { m_MimeType = value; }
        }

        public void AbortRequest()
        {
            _abortRequest = true;
        }

        /// <summary>
        /// Lets the browser's client pass the file request that a redirect of this request makes.
        /// </summary>
        public void AddFileRequestToWhiteList(CefRequest request)
        {
            IxneviaCefClient.GetClient(_browserId)?.AddFileRequestToWhiteList(request.Identifier);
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

                var url = new Uri(m_Url);
                if (!s_Handlers.TryGetValue(url.Host, out var handler))
                {
                    s_Logger.LogWarning("no handler for ixnevia url: " + m_Url);
                    AbortRequest();
                    return true;
                }

                Stream responseStream = null;
                long responseLength = -1;
                string redirectUrl = null;
                if (!handler.Open(this, request, url, ref responseStream, ref responseLength, ref redirectUrl))
                {
                    responseStream?.Dispose();
                    AbortRequest();
                    return true;
                }

                // Handlers that write into a memory stream leave it at its end.
                if (responseStream != null && responseStream.CanSeek)
                    responseStream.Position = 0;

                m_ResponseStream = responseStream;
                _responseLength = responseLength;
                _redirectUrl = redirectUrl;
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("error opening ixnevia url: " + m_Url, ex);
                AbortRequest();
            }
            return true;
        }
    }
}
