/*
 * Holds a response body and headers; the body is never null, becoming empty when none was given.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace IxneVia.Client.BL.SocialAdapters.Common
{
    public class ApiResponse
    {
        public string Body { get; private set; }
        public WebHeaderCollection Headers { get; private set; }

        /// <summary>
        /// Headers stay null with this constructor.
        /// </summary>
        public ApiResponse()
        {
            this.Body = string.Empty;
        }

        public ApiResponse(WebHeaderCollection headers, string body)
        {
            this.Body = body != null ? body : string.Empty;
            this.Headers = headers;
        }
    }
}
