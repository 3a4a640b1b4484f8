/*
 * Holds the text body and headers of an HTTP reply. Both constructors leave Body non-null by
 * substituting an empty string, while Headers may stay null.
 */
namespace Ixnevia.Social.Common
{
    public class ApiResponse
    {
        public string Body { get; private set; }

        public System.Net.WebHeaderCollection Headers { get; private set; }

        public ApiResponse()
        {
            Body = string.Empty;
        }

        public ApiResponse(System.Net.WebHeaderCollection headers, string body)
        {
            Body = body != null ? body : string.Empty;
            Headers = headers;
        }
    }
}
