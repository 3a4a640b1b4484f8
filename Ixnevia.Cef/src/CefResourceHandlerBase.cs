/*
 * Serves an in-memory byte buffer to the browser as the response to a request. Subclasses fill
 * m_responseData and m_mimeType, and getMimeType can choose the type from the request's resource
 * type. GetResponseHeaders then reports the length, or 404 when there is no buffer, and
 * ReadResponse copies the buffer out in chunks, advancing m_pos until it is used up.
 */
using System;
using System.IO;
using Xilium.CefGlue;
using IxneVia.Client.CommonUtils.Logging;

namespace Ixnevia.Cef
{
	public abstract class CefResourceHandlerBase : CefResourceHandler
	{
		private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

		protected static int m_requestNo;

		protected int m_pos = 0;

		protected byte[] m_responseData = null;

		protected string m_mimeType = null;

		protected string m_Url;

		protected override void GetResponseHeaders(CefResponse response, out long responseLength, out string redirectUrl)
		{
			var headerMap = response.GetHeaderMap();
			headerMap["Cache-Control"] = "no-cache, no-store, must-revalidate"; //IE is using cache if this header does not exist!
			response.SetHeaderMap(headerMap);

			response.MimeType = m_mimeType;
			// A null buffer reports length 0 and, below, status 404, so the browser shows a
			// missing resource instead of reading data.
			responseLength = m_responseData != null ? m_responseData.Length : 0;

			if (m_responseData == null)
				response.Status = 404;

			redirectUrl = null;
		}

		protected string getMimeType(CefRequest request)
		{
			// Resource types not listed below, such as the main frame, keep this default.
			m_mimeType = "text/html";
			switch (request.ResourceType)
			{
				case CefResourceType.Stylesheet:
					m_mimeType = "text/css";
					break;
				case CefResourceType.Script:
					m_mimeType = "text/javascript";
					break;
				case CefResourceType.FontResource:
					m_mimeType = "font/opentype";
					break;
				case CefResourceType.Image:
					m_mimeType = "image";
					break;
				case CefResourceType.Xhr:
					m_mimeType = "text/plain";
					break;
			}

			return m_mimeType;
		}

		protected override bool ReadResponse(Stream response, int bytesToRead, out int bytesRead, CefCallback callback)
		{
			// Returning false with zero bytes read tells the browser the response is complete.
			// This also covers a missing buffer and a cursor already at the end.
			if (bytesToRead == 0 || m_responseData == null || m_pos >= m_responseData.Length)
			{
				bytesRead = 0;
				return false;
			}

			// For example, with a 10000-byte buffer, m_pos 8192 and bytesToRead 8192, count is
			// 1808, which writes the final bytes.
			int count = Math.Min(bytesToRead, m_responseData.Length - m_pos);

			response.Write(m_responseData, m_pos, count);
			m_pos += count;

			bytesRead = count;

			return true;
		}

		protected override bool CanGetCookie(CefCookie cookie)
		{
			return true;
		}

		protected override bool CanSetCookie(CefCookie cookie)
		{
			return true;
		}

		protected override void Cancel()
		{
		}
	}
}
