/*
 * Serves a CEF resource response from the Stream in m_ResponseStream, with support for a single
 * byte range. Derived handlers fill the protected fields (stream, MIME type, URL, method, redirect
 * or abort flag); this base Open declines every request. HandleStreamHeader stores the request's
 * Range header, and GetResponseHeaders builds status, CORS, cache and length headers from the
 * fields, passing range requests to HandleRangeRequest, which also seeks the stream to the range
 * start. Read and Skip then work from the stream's current position, and Dispose releases the
 * stream and the copy buffer.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using Xilium.CefGlue;
using IxneVia.Client.CommonUtils.Logging;

namespace Ixnevia.Cef.Browser.Handlers
{
    public abstract class CefResourceHandlerBase : CefResourceHandler
    {
        public const string kMethodHEAD = "HEAD";
        protected static readonly ILogger s_Logger = LogHelper.GetLogger();

        protected Stream m_ResponseStream;
        protected string m_Method = string.Empty;
        /// <summary>
        /// Length reported when no stream is set; -1 keeps Content-Length out of the headers.
        /// </summary>
        protected long _responseLength = -1;
        protected bool _disableCache = true;
        protected string m_MimeType;
        protected string m_Url;
        /// <summary>
        /// Raw Range header value such as "bytes=100-199", set by HandleStreamHeader; when
        /// non-empty, GetResponseHeaders takes the range path.
        /// </summary>
        protected string m_ContenRange;
        protected byte[] m_Buffer;
        protected ulong _id;
        /// <summary>
        /// _redirectUrl and _abortRequest are checked before any header is built; abort wins when
        /// both are set.
        /// </summary>
        protected string _redirectUrl;
        protected bool _abortRequest;

        protected CefResourceHandlerBase() : base()
        {
        }

        protected CefResourceHandlerBase(CefBrowser browser) : base()
        {

        }

        protected override void GetResponseHeaders(CefResponse response, out long responseLength, out string redirectUrl)
        {
            responseLength = -1;
            redirectUrl = null;

            if (_abortRequest)
            {
                response.Error = CefErrorCode.Aborted;
                return;
            }

            if (!string.IsNullOrEmpty(_redirectUrl))
            {
                redirectUrl = _redirectUrl;
                return;
            }

            try
            {
                NameValueCollection headers = response.GetHeaderMap();
                // Only image and video types may be cached; everything else, including an unknown
                // MIME type, gets no-cache.
                if (DisableCaching())
                {
                    headers["Cache-Control"] = "no-cache, no-store, must-revalidate";
                }

                //allow cors requests from all origins
                headers["Access-Control-Allow-Origin"] = "*";

                headers["Content-Type"] = m_MimeType;
                response.MimeType = m_MimeType;
                response.StatusText = "OK";

                responseLength = m_ResponseStream == null ? _responseLength : m_ResponseStream.Length;

                // HandleRangeRequest returns true whenever a Range header was seen and the length
                // is positive, even when it failed and set 404; only otherwise is the plain
                // 200/404 status chosen here.
                if (!HandleRangeRequest(response, ref responseLength, ref headers))
                {
                    // A missing stream means 404, except for HEAD, which needs no body and gets
                    // 200.
                    if (m_ResponseStream == null && m_Method != kMethodHEAD)
                        response.Status = 404;
                    else
                        response.Status = 200;

                    headers["Accept-Ranges"] = "bytes";
                }
                if (responseLength >= 0)
                    headers["Content-Length"] = responseLength.ToString();

                response.SetHeaderMap(headers);

            }
            catch (Exception ex)
            {
                responseLength = 0;
                s_Logger.LogWarningEx("response header error: " + m_Url + " method: " + m_Method, ex);
            }
        }

        protected bool HandleRangeRequest(CefResponse response, ref long contentLength, ref NameValueCollection headers)
        {
            // No Range header, or an empty or unknown length, so the caller builds a normal
            // response.
            if (string.IsNullOrEmpty(m_ContenRange) || contentLength <= 0)
            {
                return false;
            }

            try
            {
                headers.Add("Date", DateTime.Now.ToString("R"));
                headers.Add("Content-Type", m_MimeType);

                // Its boolean result is not used: when it is false, contentLength comes back 0 and
                // contentRange empty, and those are written out with status 206.
                TryGetRangeHeader(out string contentRange, out contentLength, out string unit);

                headers["Content-Length"] = contentLength.ToString();
                headers["Content-Range"] = contentRange;
                headers["Sec-Fetch-Dest"] = "video";
                headers["Accept-Ranges"] = unit ?? "bytes";

                response.Status = 206;
                response.StatusText = "Partial Content";
            }
            catch (Exception ex)
            {
                // A malformed header, such as one without '=' or with non-numeric bounds, ends
                // here with length 0 and status 404; true is still returned so the caller keeps
                // that status.
                s_Logger.LogErrorEx($"GetResponseHeaders with range error: '{m_Url}' ,'{m_ContenRange}'", ex);
                contentLength = 0;
                response.Status = 404;
            }

            return true;
        }

        private bool TryGetRangeHeader(out string contentRange, out long contentLength,out string unit)
        {
            contentRange = "";
            contentLength = 0;

            var _ = m_ContenRange.IndexOf("=");
            int dIndex = m_ContenRange.IndexOf("-");

            // The unit is the text before '='; the bounds are read from the seventh character on,
            // which fits the "bytes=" prefix.
            unit = m_ContenRange.Substring(0, _);
            string[] ary = m_ContenRange.Substring(6).Split('-');
            // Empty bounds count as 0: "bytes=100-" gives start 100 and end 0, while "bytes=-500"
            // gives start 0 and end 500.
            long start = string.IsNullOrEmpty(ary[0]) ? 0 : long.Parse(ary[0]);
            long end = string.IsNullOrEmpty(ary[1]) ? 0 : long.Parse(ary[1]);
            long contentSize = m_ResponseStream?.Length ?? 0;
            if (contentSize == 0) return false;
            // An end of 0 is read as open-ended and becomes the last byte: with 1000 bytes,
            // "bytes=100-" yields 100-999 and length 900, and "bytes=0-0" widens the same way to
            // the whole stream.
            if (end == 0) end = contentSize - 1;

            if (start > end)
            {
                return false;
            }

            if (start != m_ResponseStream.Position)
            {
                m_ResponseStream.Seek(start, SeekOrigin.Begin);
            }

            contentRange = $"{unit} {start}-{end}/{contentSize}";
            // The length runs from start to the requested end, or to the end of the stream when
            // the requested end lies past it. For example, with 1000 bytes and "bytes=100-199" the
            // header says 100-199/1000 and the length is 100.
            contentLength = Math.Min(end, contentSize - 1) - start + 1;

            return true;
        }

        /// <summary>
        /// Example: "video/mp4" or "image/png" gives false (cacheable), while "text/html" gives
        /// true.
        /// </summary>
        protected virtual bool DisableCaching()
        {
            if (string.IsNullOrEmpty(m_MimeType))
                return true;

            return !(m_MimeType.Contains("image") || m_MimeType.Contains("video"));
        }

        protected void SetMimeType(CefRequest i_Request)
        {
            m_MimeType = CefUtils.GetUrlMimeType(i_Request.Url, i_Request.ResourceType);
        }

        /// <summary>
        /// Reads the unit and start of a range such as "bytes=500-999", giving "bytes" and 500; the
        /// end is ignored. Only an empty value returns false, and input lacking '=' or '-' throws
        /// from Substring or long.Parse.
        /// </summary>
        protected static bool ParseRange(string range, ref string unit, ref long start)
        {
            if (string.IsNullOrEmpty(range)) return false;

            int _ = range.IndexOf("=");
            int dIndex = range.IndexOf("-");

            unit = range.Substring(0, _);
            start = long.Parse(range.Substring(_ + 1, dIndex - (_ + 1)));

            return true;
        }

        protected override bool Open(CefRequest request, out bool handleRequest, CefCallback callback)
        {
            callback.Dispose();

            handleRequest = false;
            return false;
        }

        protected override bool Skip(long bytesToSkip, out long bytesSkipped, CefResourceSkipCallback callback)
        {
            if (m_ResponseStream == null || !m_ResponseStream.CanSeek)
            {
                bytesSkipped = -2;
                return false;
            }
            
            // At the last byte or past the end nothing is skipped: with Length 10 and Position 9
            // the result is 0 bytes and true.
            if (m_ResponseStream.Position >= m_ResponseStream.Length -1)
            {
                bytesSkipped = 0;
                return true;
            }

            var prevPosition = m_ResponseStream.Position;
            var newPosition = m_ResponseStream.Seek(bytesToSkip, SeekOrigin.Current);
            bytesSkipped = newPosition - prevPosition;
            return true;
        }

        protected unsafe override bool Read(IntPtr dataOut, int bytesToRead, out int bytesRead, CefResourceReadCallback callback)
        {
            try
            {
                bytesRead = 0;
                callback.Dispose();

                if (m_ResponseStream == null)
                    return false;

                // This is only used to detect the end of the stream; the actual read fills up to
                // the output size.
                long bytesAvailable = Math.Min(m_ResponseStream.Length - m_ResponseStream.Position, bytesToRead);
                // Returning false with bytesRead 0 ends the response. With Length 1000 and
                // bytesToRead 256, Position 1000 stops here, while Position 900 goes on and copies
                // 100 bytes.
                if (bytesAvailable <= 0)
                    return false;

                using (var dataOutUnsafe = new UnmanagedMemoryStream((byte*)dataOut.ToPointer(), bytesToRead, bytesToRead, FileAccess.Write))
                {
                    // The buffer is reused across calls and only grows; each read takes no more
                    // from the stream than the output can hold.
                    if (m_Buffer == null || m_Buffer.Length < dataOutUnsafe.Length)
                    {
                        m_Buffer = new byte[dataOutUnsafe.Length];
                    }


                    bytesRead = m_ResponseStream.Read(m_Buffer, 0, bytesToRead);
                    if (bytesRead == 0)
                    {
                        return false;
                    }
                    dataOutUnsafe.Write(m_Buffer, 0, Math.Min((int)dataOutUnsafe.Length, bytesRead));
                    return bytesRead > 0;
                    }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("error reading resource '" + m_Url + "'", ex);
                bytesRead = 0;
                return false;
            }
        }

        protected override void Cancel()
        {
        }

        protected override void Dispose(bool disposing)
        {
            // Errors from disposing the stream are swallowed so that the buffer is still dropped
            // and base.Dispose always runs; on success the field is nulled, so later Read or Skip
            // calls see no stream.
            try
            {
                m_ResponseStream?.Dispose();
                m_ResponseStream = null;
            }
            catch { }

            m_Buffer = null;
            base.Dispose(disposing);
        }


        /// <summary>
        /// Copies only the Range header into m_ContenRange. A null request, a request without
        /// headers, or any exception leaves the previous value in place; range handling applies
        /// only if this runs before GetResponseHeaders.
        /// </summary>
        public virtual void HandleStreamHeader(CefRequest request)
        {
            try
            {
                if (request == null)
                {
                    return;
                }

                if (request.GetHeaderMap() is NameValueCollection reqHeaders)
                {
                    if (!reqHeaders.HasKeys())
                    {
                        return;
                    }

                    if (reqHeaders.Get("Range") is string header)
                    {
                        m_ContenRange = header;
                    }
                }
            }
            catch { }

        }

        public bool IsContentRange => !string.IsNullOrEmpty(m_ContenRange);
    }
}
