/*
 * Sends HttpWebRequest and HttpClient calls to the social REST API and turns each reply into an
 * ApiStatus plus headers and body. Every URL passes through ApplyBaseAddress. Each request gets
 * the delegate's token as the Authorization header when there is one, plus extra settings from a
 * RestApiRequestConfig: the one passed to the call, or else the one the instance holds. GetAsync,
 * PostAsync and PutAsync share CreateWebRequest, PerformRequest, HandleSpecialHttpStatusCodes and
 * TryReadingResponseBody, while SubmitFormAsync builds its own HttpClient. A 401 reply calls back
 * into the delegate to disconnect.
 */
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Web;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Ixnevia.Social.Common
{
    /// <summary>
    /// Optional per-request settings; a null property leaves the request's default untouched.
    /// </summary>
    public class RestApiRequestConfig
    {
        public string Referrer { get; set; }

        /// <summary>
        /// When set, fixes the request's Content-Length and turns write buffering off; PutAsync
        /// writes its body only when this is above zero.
        /// </summary>
        public long? ContentLength { get; set; }

        /// <summary>
        /// Applied after ContentLength, so an explicit value here overrides the buffering change
        /// that ContentLength makes.
        /// </summary>
        public bool? EnableWriteStreamBuffering { get; set; }

        public List<KeyValuePair<string, string>> CustomHeaders { get; set; }
    }

    public class RestApiRequest
    {
        #region Constants

        public const string kHeaderAuthorization = "Authorization";
        public const string kHeaderUserAgent = "User-Agent";
        public const string kHeaderOrigin = "Origin";
        public const string kHeaderXSuperProperties = "X-Super-Properties";
        public const string kHeaderContentLength = "Content-Length";

        #endregion

        #region Logger

        private static readonly ILogger _logger = LogHelper.GetLogger();

        #endregion

        #region Members

        /// <summary>
        /// Supplies the auth token for each request and receives Disconnect on a 401.
        /// </summary>
        private IRestApiRequestDelegate _delegate;
        private RestApiRequestConfig _config;
        /// <summary>
        /// Sent as both Content-Type and Accept by CreateWebRequest; SubmitFormAsync doesn't use
        /// it.
        /// </summary>
        private string _contentType = "application/json";
        /// <summary>
        /// Used only by CreateWebRequest; SubmitFormAsync always sends
        /// UserAgents.IxneviaClientUserAgent.
        /// </summary>
        private string _userAgent = UserAgents.IxneviaClientUserAgent;

        #endregion

        #region Constructor

        public RestApiRequest(IRestApiRequestDelegate i_Delegate, RestApiRequestConfig config = null)
        {
            _delegate = i_Delegate;
            _config = config;
        }

        #endregion

        /// <summary>
        /// The application setting "Ixnevia.Social.BaseAddress": where set, every request goes to
        /// that address instead, keeping its path and query.
        /// </summary>
        public static string BaseAddress { get; set; } = System.Configuration.ConfigurationManager.AppSettings["Ixnevia.Social.BaseAddress"];

        /// <summary>
        /// Without a base address the URL is returned as given. Otherwise the URL's scheme, host
        /// and port are dropped, and its path and query are appended to the base address after any
        /// trailing slash is trimmed from the base. For example, a base ending in "/" and a URL
        /// whose path and query are "/gfycat/share?a=1" give the base without its slash followed by
        /// "/gfycat/share?a=1". new Uri throws for a relative URL, but only on this second path.
        /// </summary>
        internal static string ApplyBaseAddress(string url)
        {
            if (string.IsNullOrEmpty(BaseAddress))
            {
                return url;
            }
            var uri = new Uri(url);
            return BaseAddress.TrimEnd('/') + uri.PathAndQuery;
        }

        /// <summary>
        /// Replaces the instance config used by later calls that pass none of their own, and always
        /// used by SubmitFormAsync.
        /// </summary>
        public void SetConfig(RestApiRequestConfig config)
        {
            _config = config;
        }

        public void SetContentType(string type)
        {
            _contentType = type;
        }

        public void SetUserAgent(string agent)
        {
            _userAgent = agent;
        }

        /// <summary>
        /// The token is read again on every call, so a changed token applies to the next request.
        /// When PerformRequest returns null, reading StatusCode throws, and the catch turns that
        /// into UnknownError with an empty ApiResponse. Replies from the server, failing ones
        /// included, come back with their headers and body.
        /// </summary>
        public async Task<KeyValuePair<ApiStatus, ApiResponse>> GetAsync(string url, RestApiRequestConfig config = null)
        {
            ApiStatus status = ApiStatus.Create(false, ApiStatus.Error.Disconnected);

            try
            {
                string token = _delegate.GetToken();

                HttpWebRequest request = CreateWebRequest(url, "GET", token, config);

                HttpWebResponse response = await PerformRequest(request);

                HttpStatusCode method_result = response.StatusCode;

                string str_content = await TryReadingResponseBody(response);

                // Special codes are checked before the range test, so 400, 401, 403, 404 and 500
                // get their own errors instead of NetworkError.
                if (HandleSpecialHttpStatusCodes(method_result, out status))
                {
                    return new KeyValuePair<ApiStatus, ApiResponse>(status, new ApiResponse(response.Headers, str_content));
                }

                // 3xx codes fall inside the accepted range and count as success, while a code such
                // as 409 gives NetworkError.
                if ((int)method_result < 200 || (int)method_result >= 400)
                {
                    _logger.LogError($"Received bad status code ({method_result.ToString()}) from REST api");

                    status = ApiStatus.Create(false, ApiStatus.Error.NetworkError);

                    return new KeyValuePair<ApiStatus, ApiResponse>(status, new ApiResponse(response.Headers, str_content));
                }

                status = ApiStatus.Create(true, ApiStatus.Error.Ok);

                return new KeyValuePair<ApiStatus, ApiResponse>(status, new ApiResponse(response.Headers, str_content));
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to send a REST API request", ex);

                status = ApiStatus.Create(false, ApiStatus.Error.UnknownError);

                return new KeyValuePair<ApiStatus, ApiResponse>(status, new ApiResponse());
            }
        }

        /// <summary>
        /// Follows the same flow as GetAsync, but the content string is written to the request
        /// stream before the response is awaited; a null content writes an empty body.
        /// </summary>
        public async Task<KeyValuePair<ApiStatus, ApiResponse>> PostAsync(string url, string content = null, RestApiRequestConfig config = null)
        {
            ApiStatus status = ApiStatus.Create(false, ApiStatus.Error.Disconnected);

            try
            {
                string token = _delegate.GetToken();

                HttpWebRequest request = CreateWebRequest(url, "POST", token, config);

                // The body has to be written and its stream closed before PerformRequest asks for
                // the response.
                using (StreamWriter writer = new StreamWriter(await request.GetRequestStreamAsync()))
                {
                    writer.Write(content);
                    writer.Flush();
                    writer.Close();
                }

                HttpWebResponse response = await PerformRequest(request);

                HttpStatusCode method_result = response.StatusCode;

                string str_content = await TryReadingResponseBody(response);

                if (HandleSpecialHttpStatusCodes(method_result, out status))
                {
                    return new KeyValuePair<ApiStatus, ApiResponse>(status, new ApiResponse(response.Headers, str_content));
                }

                if ((int)method_result < 200 || (int)method_result >= 400)
                {
                    _logger.LogError($"Received bad status code ({method_result.ToString()}) from REST api");

                    status = ApiStatus.Create(false, ApiStatus.Error.NetworkError);

                    return new KeyValuePair<ApiStatus, ApiResponse>(status, new ApiResponse(response.Headers, str_content));
                }

                status = ApiStatus.Create(true, ApiStatus.Error.Ok);

                return new KeyValuePair<ApiStatus, ApiResponse>(status, new ApiResponse(response.Headers, str_content));
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to send a REST API request", ex);

                status = ApiStatus.Create(false, ApiStatus.Error.UnknownError);

                return new KeyValuePair<ApiStatus, ApiResponse>(status, new ApiResponse());
            }
        }

        /// <summary>
        /// Follows the same flow as PostAsync, with a raw byte body.
        /// </summary>
        public async Task<KeyValuePair<ApiStatus, ApiResponse>> PutAsync(string url, byte[] content, RestApiRequestConfig config = null)
        {
            ApiStatus status = ApiStatus.Create(false, ApiStatus.Error.Disconnected);

            try
            {
                string token = _delegate.GetToken();

                HttpWebRequest request = CreateWebRequest(url, "PUT", token, config);

                // HttpWebRequest.ContentLength stays at -1 unless the config sets ContentLength,
                // so without that setting no body is written.
                if (request.ContentLength > 0)
                {
                    using (var writer = new BinaryWriter(await request.GetRequestStreamAsync()))
                    {
                        writer.Write(content);
                        writer.Flush();
                        writer.Close();
                    }
                }

                HttpWebResponse response = await PerformRequest(request);

                HttpStatusCode method_result = response.StatusCode;

                string str_content = await TryReadingResponseBody(response);

                if (HandleSpecialHttpStatusCodes(method_result, out status))
                {
                    return new KeyValuePair<ApiStatus, ApiResponse>(status, new ApiResponse(response.Headers, str_content));
                }

                if ((int)method_result < 200 || (int)method_result >= 400)
                {
                    _logger.LogError($"Received bad status code ({method_result.ToString()}) from REST api");

                    status = ApiStatus.Create(false, ApiStatus.Error.NetworkError);

                    return new KeyValuePair<ApiStatus, ApiResponse>(status, new ApiResponse(response.Headers, str_content));
                }

                status = ApiStatus.Create(true, ApiStatus.Error.Ok);

                return new KeyValuePair<ApiStatus, ApiResponse>(status, new ApiResponse(response.Headers, str_content));
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to send a REST API request", ex);

                status = ApiStatus.Create(false, ApiStatus.Error.UnknownError);

                return new KeyValuePair<ApiStatus, ApiResponse>(status, new ApiResponse());
            }
        }

        /// <summary>
        /// Posts a multipart form through a new HttpClient instead of HttpWebRequest. Headers come
        /// only from the instance config, and _contentType and _userAgent don't apply. The reply
        /// body is returned as a string rather than an ApiResponse.
        /// </summary>
        public async Task<KeyValuePair<ApiStatus, string>> SubmitFormAsync(string url, MultipartFormDataContent form, System.Threading.CancellationToken? token = null, bool includeAuthorizationHeader = true)
        {
            ApiStatus status = ApiStatus.Create(false, ApiStatus.Error.Disconnected);
            HttpClient httpClient = new HttpClient();
            HttpRequestHeaders headers = httpClient.DefaultRequestHeaders;

            string social_token = _delegate.GetToken();

            // includeAuthorizationHeader lets a caller leave the token off;
            // TryAddWithoutValidation accepts a token that isn't in a standard scheme format.
            if (includeAuthorizationHeader && !string.IsNullOrEmpty(social_token))
                headers.TryAddWithoutValidation("Authorization", social_token);

            headers.Add(kHeaderUserAgent, UserAgents.IxneviaClientUserAgent);

            if (_config != null)
            {
                // A Referrer that isn't an absolute URI throws in new Uri; it is logged and the
                // form goes out without a referrer.
                try
                {
                    if (!string.IsNullOrEmpty(_config.Referrer))
                    {
                        headers.Referrer = new Uri(_config.Referrer);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogErrorEx("", ex);
                }

                if (_config.CustomHeaders != null)
                {
                    foreach (KeyValuePair<string, string> custom_header in _config.CustomHeaders)
                    {
                        // HttpHeaders.Add validates names and values, so an invalid custom header
                        // throws out of this method instead of becoming a status.
                        headers.Add(custom_header.Key, custom_header.Value);
                    }
                }
            }

            HttpResponseMessage response;

            // Unlike the other request methods, this one has no catch, so connection failures and
            // cancellation reach the caller as exceptions.
            if (token != null && token.HasValue)
                response = await httpClient.PostAsync(ApplyBaseAddress(url), form, token.Value);
            else
                response = await httpClient.PostAsync(ApplyBaseAddress(url), form);

            // The special codes get their own failures; any other status outside 200-399 is a
            // network error, returned with the body.
            if (HandleSpecialHttpStatusCodes(response.StatusCode, out status))
            {
                return new KeyValuePair<ApiStatus, string>(status, null);
            }

            // The body is read only for codes that aren't special, so the special codes return a
            // null body.
            string responseString = await response.Content.ReadAsStringAsync();

            httpClient.Dispose();

            if ((int)response.StatusCode < 200 || (int)response.StatusCode >= 400)
            {
                _logger.LogError($"Received bad status code ({response.StatusCode.ToString()}) from REST api");

                return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.NetworkError), responseString);
            }

            return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(true, ApiStatus.Error.Ok), responseString);
        }

        /// <summary>
        /// HttpWebRequest throws a WebException for error statuses. When the exception carries a
        /// response, that response is returned, so the caller can map its status code like any
        /// other. Null is returned only when no response arrived at all, such as on a connection
        /// failure.
        /// </summary>
        private async Task<HttpWebResponse> PerformRequest(HttpWebRequest request)
        {
            try
            {
                HttpWebResponse response = await Task<WebResponse>.Factory.FromAsync(request.BeginGetResponse, request.EndGetResponse, request) as HttpWebResponse;

                return response;
            }
            catch (WebException ex)
            {
                if (ex.Response == null)
                {
                    _logger.LogErrorEx("Failed to send a HTTP request", ex);

                    return null;
                }

                return ex.Response as HttpWebResponse;
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to send a HTTP request", ex);

                return null;
            }
        }

        private HttpWebRequest CreateWebRequest(string url, string method, string token, RestApiRequestConfig config = null)
        {
            // A per-call config replaces the instance config wholesale; the two are never merged.
            HttpWebRequest request = WebRequest.Create(new Uri(ApplyBaseAddress(url))) as HttpWebRequest;

            request.Method = method;
            request.ContentType = _contentType;
            request.Accept = _contentType;
            request.UserAgent = _userAgent;

            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Add(kHeaderAuthorization, token);
            }

            if (_config == null && config == null)
                return request;

            if (config == null)
                config = _config;

            if (!string.IsNullOrEmpty(config.Referrer))
                request.Referer = config.Referrer;

            // For example, ContentLength 1024 together with EnableWriteStreamBuffering true sends
            // a fixed length with buffering on, because the check below overrides the false set
            // here.
            if (config.ContentLength != null && config.ContentLength.HasValue)
            {
                request.ContentLength = config.ContentLength.Value;
                request.AllowWriteStreamBuffering = false;
            }

            if (config.EnableWriteStreamBuffering != null && config.EnableWriteStreamBuffering.HasValue)
            {
                request.AllowWriteStreamBuffering = config.EnableWriteStreamBuffering.Value;
            }

            if (config.CustomHeaders != null)
            {
                foreach (KeyValuePair<string, string> custom_header in config.CustomHeaders)
                {
                    // WebHeaderCollection.Add throws for restricted headers such as Content-Length
                    // or User-Agent, which have to go through the request properties above.
                    request.Headers.Add(custom_header.Key, custom_header.Value);
                }
            }

            return request;
        }

        /// <summary>
        /// Returns true with a status set for 401, 400, 404, 403 and 500, and false with a null
        /// status for anything else. Only 401 has a side effect: it calls the delegate's Disconnect
        /// before returning. 404 is logged as info rather than as an error.
        /// </summary>
        private bool HandleSpecialHttpStatusCodes(HttpStatusCode statusCode, out ApiStatus status)
        {
            status = null;

            if (statusCode == HttpStatusCode.Unauthorized)
            {
                _logger.LogError("Received 401 from REST api - disconnecting...");

                _delegate.Disconnect();

                status = ApiStatus.Create(false, ApiStatus.Error.Disconnected);

                return true;
            }

            if (statusCode == HttpStatusCode.BadRequest)
            {
                _logger.LogError("Received 400 from REST api");

                status = ApiStatus.Create(false, ApiStatus.Error.BadRequest);

                return true;
            }

            if (statusCode == HttpStatusCode.NotFound)
            {
                _logger.LogInfo("Requested item from REST api not found");

                status = ApiStatus.Create(false, ApiStatus.Error.NotFound);

                return true;
            }

            if (statusCode == HttpStatusCode.Forbidden)
            {
                _logger.LogError("Received 403 from REST api");

                status = ApiStatus.Create(false, ApiStatus.Error.Forbidden);

                return true;
            }

            if (statusCode == HttpStatusCode.InternalServerError)
            {
                _logger.LogError("Received 500 from REST api");

                status = ApiStatus.Create(false, ApiStatus.Error.InternalServerError);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns an empty string when the body can't be read, so the ApiResponse built from it
        /// gets a non-null string; disposing the reader closes the response stream.
        /// </summary>
        private async Task<string> TryReadingResponseBody(HttpWebResponse httpWebResponse)
        {
            try
            {
                using (var reader = new StreamReader(httpWebResponse.GetResponseStream()))
                {
                    return await reader.ReadToEndAsync();
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to read response", ex);
            }

            return string.Empty;
        }
    }
}
