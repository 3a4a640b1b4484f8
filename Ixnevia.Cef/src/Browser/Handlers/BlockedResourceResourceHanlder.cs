/*
 * Answers every request with an empty 404 response. Open accepts the request at once and records
 * any Range header through the base class, and GetResponseHeaders then reports status 404 with
 * length 0 and no redirect. Read and Skip return false with zero counts, so no body is ever
 * streamed.
 */
using System;
using Xilium.CefGlue;

namespace Ixnevia.Cef.Browser.Handlers
{
    public class BlockedResourceResourceHanlder : CefResourceHandlerBase
    {
        public BlockedResourceResourceHanlder() : base()
        {
        }

        protected override bool Open(CefRequest request, out bool handleRequest, CefCallback callback)
        {
            callback.Dispose();
            HandleStreamHeader(request);
            handleRequest = true;
            return true;
        }

        /// <summary>
        /// Replaces the base header logic entirely, so no CORS, cache, content-type or range
        /// headers are added.
        /// </summary>
        protected override void GetResponseHeaders(CefResponse i_Response, out long i_ResponseLength, out string i_RedirectUrl)
        {
            i_RedirectUrl = null;
            i_ResponseLength = 0;
            i_Response.Status = 404; // file not found
        }

        protected override bool Read(IntPtr dataOut, int bytesToRead, out int bytesRead, CefResourceReadCallback callback)
        {
            bytesRead = 0;
            callback.Dispose();
            return false;
        }

        protected override bool Skip(long bytesToSkip, out long bytesSkipped, CefResourceSkipCallback callback)
        {
            bytesSkipped = 0;
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }

}
