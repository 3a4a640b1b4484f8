/*
 * Sends authenticated GET, POST and PUT requests through HttpWebRequest, and multipart form posts
 * through HttpClient, turning each reply into an ApiStatus paired with the headers and body. A
 * delegate supplies the token before every request and is asked to disconnect when the server
 * answers 401 or 400. CreateWebRequest builds each HttpWebRequest from the stored content type,
 * the user agent and either the per-call or the stored config. PerformRequest sends the request
 * and also hands back error responses, and TryReadingResponseBody reads the body.
 * HandleSpecialHttpStatusCodes maps a few status codes before the generic 200-399 success check.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Web.RestApi;

namespace IxneVia.Client.BL.SocialAdapters.Common
{
    /// <summary>
    /// Optional extras for a request; when a per-call config is given it replaces the stored one
    /// entirely rather than being merged with it.
    /// </summary>
    public class RestApiRequestConfig
    {
        public string Referrer { get; set; }
        public long? ContentLength { get; set; }
        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> CustomHeaders { get; set; }
    }

    public class RestApiRequest
    {
        #region Headers
        /// <summary>
        /// Header names; CreateWebRequest adds Authorization and SubmitFormAsync adds User-Agent.
        /// </summary>
        public const string kHeaderAuthorization = "Authorization";
        public const string kHeaderUserAgent = "User-Agent";
        public const string kHeaderOrigin = "Origin";
        public const string kHeaderXSuperProperties = "X-Super-Properties";
        public const string kHeaderContentLength = "Content-Length";
        #endregion

        /// <summary>
        /// Source of the token read at the start of each request, and the target of Disconnect on a
        /// 401 or 400 reply.
        /// </summary>
        private IRestApiRequestDelegate _delegate;
        /// <summary>
        /// Fallback config that CreateWebRequest uses when a call passes none, and the only config
        /// SubmitFormAsync reads.
        /// </summary>
        private RestApiRequestConfig _config = null;

        /// <summary>
        /// Sent by CreateWebRequest both as Content-Type and as Accept.
        /// </summary>
        private string _contentType = "application/json";
        /// <summary>
        /// Applies only to the HttpWebRequest-based calls; SubmitFormAsync always sends the default
        /// client user agent.
        /// </summary>
        private string _userAgent = UserAgents.IxneviaClientUserAgent;

        /// <summary>
        /// Shared by all instances, with net logging switched off.
        /// </summary>
        private static readonly ILogger _logger = LogHelper.GetLogger(enableNetLogging: false);

        #region C'tor and delegate functions

        public RestApiRequest(IRestApiRequestDelegate i_Delegate, RestApiRequestConfig config)
        {
            this._delegate = i_Delegate;
            this._config = config;
        }

        /// <summary>
        /// Replaces the stored fallback config for later requests, including SubmitFormAsync.
        /// </summary>
        public void SetConfig(RestApiRequestConfig config)
        {
            this._config = config;
        }

        /// <summary>
        /// Affects requests created after this call, since CreateWebRequest reads the field each
        /// time.
        /// </summary>
        public void SetContentType(string type)
        {
            this._contentType = type;
        }

        public void SetUserAgent(string agent)
        {
            this._userAgent = agent;
        }

        #endregion

        /// <summary>
        /// Returns a pair of status and response and does not throw. Any exception ends in the
        /// catch with UnknownError and an empty ApiResponse; this includes reading StatusCode when
        /// PerformRequest returns null after a connection failure.
        /// </summary>
        public async Task<System.Collections.Generic.KeyValuePair<ApiStatus, ApiResponse>> GetAsync(string url, RestApiRequestConfig config = null)
        {
            var errorResult = ApiStatus.Create(false, ApiStatus.Error.Disconnected);

            try
            {
                var token = this._delegate.GetToken();
                var webRequest = this.CreateWebRequest(url, "GET", token, config);
                var response = await this.PerformRequest(webRequest);

                // Handle special codes - handling 401 and error reporting
                HttpStatusCode statusCode = response.StatusCode;
                // The body is read before the status checks, so special-code and bad-status
                // results also carry it back to the caller.
                var responseBody = await this.TryReadingResponseBody(response);
                // On 400, 401, 403, 404 or 500 the mapped status is returned at once, so those
                // codes never reach the range check below.
                if (this.HandleSpecialHttpStatusCodes(statusCode, out errorResult))
                {
                    return new System.Collections.Generic.KeyValuePair<ApiStatus, ApiResponse>(errorResult, new ApiResponse(response.Headers, responseBody));
                }

                // nothing to do in case of such response
                if (((int)statusCode) < 200 || ((int)statusCode) >= 400)
                {
                    _logger.LogError(string.Format("Received bad status code ({0}) from REST api", statusCode.ToString()));
                    errorResult = ApiStatus.Create(false, ApiStatus.Error.NetworkError);
                    return new System.Collections.Generic.KeyValuePair<ApiStatus, ApiResponse>(errorResult, new ApiResponse(response.Headers, responseBody));
                }

                var result = ApiStatus.Create(true);

                return new System.Collections.Generic.KeyValuePair<ApiStatus, ApiResponse>(result, new ApiResponse(response.Headers, responseBody));
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to send a REST API request", e);
                errorResult = ApiStatus.Create(false, ApiStatus.Error.UnknownError);
                return new System.Collections.Generic.KeyValuePair<ApiStatus, ApiResponse>(errorResult, new ApiResponse());
            }
        }

        /// <summary>
        /// Same flow as GetAsync, but the content is first written as text into the request stream;
        /// a null content writes nothing, so the body is empty.
        /// </summary>
        public async Task<System.Collections.Generic.KeyValuePair<ApiStatus, ApiResponse>> PostAsync(string url, string content = null, RestApiRequestConfig config = null)
        {
            var errorResult = ApiStatus.Create(false, ApiStatus.Error.Disconnected);

            try
            {
                var token = this._delegate.GetToken();
                var request = this.CreateWebRequest(url, "POST", token, config);
                // StreamWriter uses UTF-8 by default, and disposing it closes the request stream
                // before the response is requested, as HttpWebRequest expects.
                using (var writer = new StreamWriter(await request.GetRequestStreamAsync()))
                {
                    writer.Write(content);
                    writer.Flush();
                    writer.Close();
                }

                var response = await this.PerformRequest(request);

                // Handle special codes - handling 401 and error reporting
                HttpStatusCode statusCode = response.StatusCode;
                var responseBody = await this.TryReadingResponseBody(response);
                if (this.HandleSpecialHttpStatusCodes(statusCode, out errorResult))
                {
                    return new System.Collections.Generic.KeyValuePair<ApiStatus, ApiResponse>(errorResult, new ApiResponse(response.Headers, responseBody));
                }

                // nothing to do in case of such response
                if (((int)statusCode) < 200 || ((int)statusCode) >= 400)
                {
                    _logger.LogError(string.Format("Received bad status code ({0}) from REST api", statusCode.ToString()));
                    errorResult = ApiStatus.Create(false, ApiStatus.Error.NetworkError);
                    return new System.Collections.Generic.KeyValuePair<ApiStatus, ApiResponse>(errorResult, new ApiResponse(response.Headers, responseBody));
                }

                var result = ApiStatus.Create(true);

                return new System.Collections.Generic.KeyValuePair<ApiStatus, ApiResponse>(result, new ApiResponse(response.Headers, responseBody));
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to send a REST API request", e);
                errorResult = ApiStatus.Create(false, ApiStatus.Error.UnknownError);
                return new System.Collections.Generic.KeyValuePair<ApiStatus, ApiResponse>(errorResult, new ApiResponse());
            }
        }

        /// <summary>
        /// Same flow again with raw bytes; a null content makes BinaryWriter throw, and the catch
        /// turns that into UnknownError.
        /// </summary>
        public async Task<System.Collections.Generic.KeyValuePair<ApiStatus, ApiResponse>> PutAsync(string url, byte[] content, RestApiRequestConfig config = null)
        {
            var errorResult = ApiStatus.Create(false, ApiStatus.Error.Disconnected);

            try
            {
                var token = this._delegate.GetToken();
                var request = this.CreateWebRequest(url, "PUT", token, config);
                // BinaryWriter.Write(byte[]) writes only the bytes, with no length prefix.
                using (var writer = new BinaryWriter(await request.GetRequestStreamAsync()))
                {
                    writer.Write(content);
                    writer.Flush();
                    writer.Close();
                }

                var response = await this.PerformRequest(request);

                // Handle special codes - handling 401 and error reporting
                var statusCode = response.StatusCode;
                var responseBody = await this.TryReadingResponseBody(response);
                if (this.HandleSpecialHttpStatusCodes(statusCode, out errorResult))
                {
                    return new System.Collections.Generic.KeyValuePair<ApiStatus, ApiResponse>(errorResult, new ApiResponse(response.Headers, responseBody));
                }

                // nothing to do in case of such response
                if (((int)statusCode) < 200 || ((int)statusCode) >= 400)
                {
                    _logger.LogError(string.Format("Received bad status code ({0}) from REST api", statusCode.ToString()));
                    errorResult = ApiStatus.Create(false, ApiStatus.Error.NetworkError);
                    return new System.Collections.Generic.KeyValuePair<ApiStatus, ApiResponse>(errorResult, new ApiResponse(response.Headers, responseBody));
                }

                var result = ApiStatus.Create(true);
                return new System.Collections.Generic.KeyValuePair<ApiStatus, ApiResponse>(result, new ApiResponse(response.Headers, responseBody));
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to send a REST API request", e);
                errorResult = ApiStatus.Create(false, ApiStatus.Error.UnknownError);
                return new System.Collections.Generic.KeyValuePair<ApiStatus, ApiResponse>(errorResult, new ApiResponse());
            }
        }

        /// <summary>
        /// Unlike the other methods, exceptions here propagate, and the stored config is used
        /// instead of a per-call one. Any other status outside 200-399, such as 429 or 502, is a
        /// NetworkError, as in the other methods.
        /// </summary>
        public async Task<System.Collections.Generic.KeyValuePair<ApiStatus, string>> SubmitFormAsync(string url,
            MultipartFormDataContent form, bool includeAuthorizationHeader = true)
        {
            var status = ApiStatus.Create(false, ApiStatus.Error.Disconnected);
            var httpClient = new HttpClient();

            var requestHeaders = httpClient.DefaultRequestHeaders;
            string token = _delegate.GetToken();
            // The token is used as the scheme of the Authorization header with no parameter, so
            // the header value is just the token text. An empty token, or
            // includeAuthorizationHeader set to false, sends no Authorization header.
            if (includeAuthorizationHeader && !string.IsNullOrEmpty(token))
                requestHeaders.Authorization = new AuthenticationHeaderValue(token);
            requestHeaders.Add(kHeaderUserAgent, UserAgents.IxneviaClientUserAgent);
            if (this._config != null)
            {
                // A Referrer that is not a valid absolute URI makes the Uri constructor throw; the
                // error is logged and the form is still sent without a Referer.
                try
                {
                    if (!string.IsNullOrEmpty(this._config.Referrer))
                    {
                        requestHeaders.Referrer = new Uri(this._config.Referrer);
                    }
                }
                catch (Exception exp)
                {
                    _logger.LogErrorEx(string.Empty, exp);
                }

                // Each custom header is added as given, and an invalid header name makes Add throw
                // to the caller.
                if (this._config.CustomHeaders != null)
                {
                    foreach (var kvp in this._config.CustomHeaders)
                    {
                        requestHeaders.Add(kvp.Key, kvp.Value);
                    }
                }
            }
            // Unlike the HttpWebRequest path, HttpClient does not throw for error status codes, so
            // the status is checked directly on the response.
            var response = await httpClient.PostAsync(url, form);
            // On a special code the body is not read, and the result carries a null string.
            if (HandleSpecialHttpStatusCodes(response.StatusCode, out status))
                return new System.Collections.Generic.KeyValuePair<ApiStatus, string>(status, null);

            var responseBody = await response.Content.ReadAsStringAsync();
            httpClient.Dispose();
            if (((int)response.StatusCode) < 200 || ((int)response.StatusCode) >= 400)
            {
                _logger.LogError(string.Format("Received bad status code ({0}) from REST api", response.StatusCode.ToString()));
                return new System.Collections.Generic.KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.NetworkError), responseBody);
            }
            return new System.Collections.Generic.KeyValuePair<ApiStatus, string>(ApiStatus.Create(true), responseBody);
        }

        #region Private functions

        /// <summary>
        /// Wraps the Begin/End pair as a task. HttpWebRequest throws WebException for error
        /// statuses such as 404, so the response inside that exception is returned like a normal
        /// one. Only a failure with no response at all, such as a connection error, or any other
        /// exception, yields null.
        /// </summary>
        private async Task<HttpWebResponse> PerformRequest(HttpWebRequest request)
        {
            try
            {
                var methodParam = (await Task<WebResponse>.Factory.FromAsync(
                    request.BeginGetResponse,
                    request.EndGetResponse, request)) as HttpWebResponse;
                return methodParam;
            }
            catch (WebException webEx)
            {
                if (webEx.Response == null)
                {
                    _logger.LogErrorEx("Failed to send a HTTP request", webEx);
                    return null;
                }
                var resp = webEx.Response as HttpWebResponse;
                return resp;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to send a HTTP request", e);
                return null;
            }
        }

        /// <summary>
        /// Builds the request but does not send it. The per-call config wins outright over the
        /// stored one: with a stored Referrer and a per-call config holding only CustomHeaders, no
        /// Referer is set.
        /// </summary>
        private HttpWebRequest CreateWebRequest(string url, string method, string token, RestApiRequestConfig config = null)
        {
            var request = System.Net.WebRequest.Create(new Uri(url)) as HttpWebRequest;
            request.Method = method;
            request.ContentType = this._contentType;
            request.Accept = this._contentType;
            request.UserAgent = this._userAgent;
            // The token is sent as the whole Authorization value, without a scheme prefix; a null
            // or empty token leaves the header off.
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Add(kHeaderAuthorization, token);
            }

            if (this._config != null || config != null)
            {
                if (config == null)
                {
                    config = this._config;
                }

                if (!string.IsNullOrEmpty(config.Referrer))
                {
                    request.Referer = config.Referrer;
                }

                // A preset ContentLength must match the bytes written later, because
                // HttpWebRequest rejects a body whose length differs from it.
                if (config.ContentLength != null)
                {
                    request.ContentLength = config.ContentLength.Value;
                }

                if (config.CustomHeaders != null)
                {
                    foreach (var kvp in config.CustomHeaders)
                    {
                        // WebHeaderCollection.Add throws for restricted headers such as
                        // Content-Length or User-Agent, which have to be set through properties;
                        // that exception reaches the caller's catch.
                        request.Headers.Add(kvp.Key, kvp.Value);
                    }
                }
            }

            return request;
        }

        /// <summary>
        /// Returns true with the status to report when the code is one of the five handled ones;
        /// otherwise it returns false with a null status and leaves the range check to the caller.
        /// </summary>
        private bool HandleSpecialHttpStatusCodes(HttpStatusCode statusCode, out ApiStatus status)
        {
            status = null;
            // Both 401 and 400 ask the delegate to disconnect and report Disconnected.
            if (statusCode == HttpStatusCode.Unauthorized)
            {
                _logger.LogError("Received 401 from REST api - disconnecting...");

                this._delegate.Disconnect();
                status = ApiStatus.Create(false, ApiStatus.Error.Disconnected);
                return true;
            }

            if (statusCode == HttpStatusCode.BadRequest)
            {
                _logger.LogError("Received 400 from REST api - disconnecting...");

                this._delegate.Disconnect();
                status = ApiStatus.Create(false, ApiStatus.Error.Disconnected);
                return true;
            }

            // 404 and 403 map to their own errors without disconnecting, and 404 is logged only as
            // info.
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
        /// Returns the whole body, or an empty string if the stream cannot be read; a null response
        /// makes GetResponseStream throw and also yields an empty string.
        /// </summary>
        private async Task<string> TryReadingResponseBody(HttpWebResponse httpWebResponse)
        {
            string responseBody;
            try
            {
                using (var reader = new StreamReader(httpWebResponse.GetResponseStream()))
                {
                    responseBody = await reader.ReadToEndAsync();
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to read response", e);
                responseBody = string.Empty;
            }
            return responseBody;
        }

        #endregion
    }
}
