/*
 * Holds a REST call's outcome: the inherited success flag and optional RestApiError code, plus the
 * HTTP status code and a free-text error message.
 */
using System.Net;

namespace IxneVia.Client.CommonUtils.Web.RestApi
{
    public sealed class RestApiStatus : ApiStatus<RestApiError>
    {
        public HttpStatusCode StatusCode { get; private set; }

        public RestApiStatus(bool success = true, RestApiError? errorCode = null, HttpStatusCode statusCode = HttpStatusCode.OK)
        {
            Success = success;
            ErrorCode = errorCode;
            StatusCode = statusCode;
        }

        public string Error { get; set; }
    }
}
