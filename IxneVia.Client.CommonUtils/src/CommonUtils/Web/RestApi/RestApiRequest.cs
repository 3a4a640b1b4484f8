/*
 * Sends JSON GET, PUT and POST requests and multipart form posts to a REST API, and returns each
 * outcome as a RestApiStatus paired with the response body. GET, PUT and POST build an
 * HttpWebRequest through CreateWebRequest, run it through PerformRequest and read the body. They
 * then pass the HTTP status to HandleSpecialHttpStatusCodes before a generic 200–399 success
 * check. Form posts use HttpClient but apply the same header and status rules. The injected
 * delegate supplies the authorization token and is told to disconnect on 401, and on 400 unless
 * the caller opts out.
 */
using IxneVia.Client.CommonUtils.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;

namespace IxneVia.Client.CommonUtils.Web.RestApi
{
    public class RestApiRequest
    {
        private static readonly ILogger _logger = LogHelper.GetLogger(false);

        public const string kHeaderAuthorization = "Authorization";
        public const string kHeaderUserAgent = "User-Agent";
        public const string kHeaderOrigin = "Origin";
        public const string kHeaderXSuperProperties = "X-Super-Properties";

        private const string kContentType = "application/json";

        /// <summary>
        /// Supplies the Authorization value through GetToken. It is told to Disconnect when the API
        /// rejects the session (see HandleSpecialHttpStatusCodes).
        /// </summary>
        private readonly IRestApiRequestDelegate _delegate = null;
        /// <summary>
        /// May be null. When null, requests carry only the JSON, user-agent and authorization
        /// headers, with no referrer or custom headers.
        /// </summary>
        private readonly RestApiRequestConfig _config;

        public RestApiRequest(IRestApiRequestDelegate i_Delegate, RestApiRequestConfig config = null)
        {
            _delegate = i_Delegate;
            _config = config;
        }

        /// <summary>
        /// Never throws, because any exception becomes UnknownError with an empty body. A non-empty
        /// token overrides the delegate's and gets a "Bearer " prefix, while the delegate's value
        /// is sent unchanged. Passing reportDisconnect as false keeps a 400 from disconnecting the
        /// delegate, but a 401 still disconnects.
        /// </summary>
        public async Task<KeyValuePair<RestApiStatus, string>> GetAsync(string url, bool reportDisconnect = true, string token = null)
        {
            RestApiStatus result = null;

            try
            {
                string currentToken = (!string.IsNullOrEmpty(token) ? "Bearer " + token : _delegate.GetToken());

                HttpWebRequest request = CreateWebRequest(url, "GET", currentToken);
                HttpWebResponse response = await PerformRequest(request);


                // PerformRequest yields null when no HTTP response arrived at all. The Error text
                // only marks the case where no token was available.
                if (response == null)
                {
                    result = new RestApiStatus(false, RestApiError.UnknownError)
                    {
                            Error = (string.IsNullOrEmpty(currentToken)) ? "missing token" : ""
                           };
                    return new KeyValuePair<RestApiStatus, string>(result, string.Empty);
                }
                HttpStatusCode statusCode = response.StatusCode;
                // The body is read before status handling, so error statuses still return whatever
                // body the server sent.
                string body = await TryReadingResponseBody(response);
                // Special codes are checked first, so 400, 401, 403 and 404 map to their own
                // errors instead of the generic NetworkError below.
                if (HandleSpecialHttpStatusCodes(url, statusCode, out result, reportDisconnect))
                {
                    return new KeyValuePair<RestApiStatus, string>(result, body);
                }
                // Any status outside 200–399 that was not special, such as 500 or 503, becomes
                // NetworkError carrying the real code, and any 3xx counts as success.
                if ((int)statusCode < 200 || (int)statusCode >= 400)
                {
                    _logger.LogError("Received bad status code (" + statusCode.ToString() + ") from REST api", Array.Empty<object>());
                    result = new RestApiStatus(false, RestApiError.NetworkError, statusCode);
                    return new KeyValuePair<RestApiStatus, string>(result, body);
                }
                result = new RestApiStatus(true, null, HttpStatusCode.OK);
                return new KeyValuePair<RestApiStatus, string>(result, body);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to send a REST API request", ex);
                result = new RestApiStatus(false, RestApiError.UnknownError, HttpStatusCode.OK);
                return new KeyValuePair<RestApiStatus, string>(result, string.Empty);
            }
        }

        /// <summary>
        /// Writes content as a JSON request body and sends the delegate's token. Unlike GetAsync, a
        /// 500 maps to InternalServerError and a 400 always disconnects the delegate. Exceptions
        /// become UnknownError with an empty body.
        /// </summary>
        public async Task<KeyValuePair<RestApiStatus, string>> PutAsync(string url, string content)
        {
            RestApiStatus result = new RestApiStatus(false, RestApiError.Disconnected, HttpStatusCode.OK);

            try
            {
                string token = _delegate.GetToken();
                HttpWebRequest request = CreateWebRequest(url, "PUT", token);
                // The body must be fully written and the stream closed before PerformRequest asks
                // for the response. The writer uses StreamWriter's default UTF-8 encoding.
                using (StreamWriter streamWriter = new StreamWriter(await request.GetRequestStreamAsync()))
                {
                    streamWriter.Write(content);
                    streamWriter.Flush();
                    streamWriter.Close();
                }
                HttpWebResponse response = await PerformRequest(request);

                HttpStatusCode statusCode = response.StatusCode;
                string body = await TryReadingResponseBody(response);
                if (HandleSpecialHttpStatusCodes(url, statusCode, out result, reportDisconnect: true))
                {
                    return new KeyValuePair<RestApiStatus, string>(result, body);
                }
                // Checked before the range test, so a 500 is reported as InternalServerError
                // rather than NetworkError.
                if (statusCode == HttpStatusCode.InternalServerError)
                {
                    result = new RestApiStatus(false, RestApiError.InternalServerError, statusCode);
                    return new KeyValuePair<RestApiStatus, string>(result, body);
                }
                if ((int)statusCode < 200 || (int)statusCode >= 400)
                {
                    _logger.LogError("Received bad status code (" + statusCode.ToString() + ") from REST api", Array.Empty<object>());
                    result = new RestApiStatus(false, RestApiError.NetworkError, statusCode);
                    return new KeyValuePair<RestApiStatus, string>(result, body);
                }
                result = new RestApiStatus(true);
                return new KeyValuePair<RestApiStatus, string>(result, body);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to send a REST API request", ex);
                result = new RestApiStatus(false, RestApiError.UnknownError, HttpStatusCode.Unused);
                return new KeyValuePair<RestApiStatus, string>(result, string.Empty);
            }
        }

        /// <summary>
        /// Follows the same flow and status mapping as PutAsync, differing only in the POST method.
        /// </summary>
        public async Task<KeyValuePair<RestApiStatus, string>> PostAsync(string url, string content)
        {
            RestApiStatus result = new RestApiStatus(false, RestApiError.Disconnected, HttpStatusCode.OK);

            try
            {
                string token = _delegate.GetToken();
                HttpWebRequest request = CreateWebRequest(url, "POST", token);
                using (StreamWriter streamWriter = new StreamWriter(await request.GetRequestStreamAsync()))
                {
                    streamWriter.Write(content);
                    streamWriter.Flush();
                    streamWriter.Close();
                }
                HttpWebResponse response = await PerformRequest(request);

                HttpStatusCode statusCode = response.StatusCode;
                string body = await TryReadingResponseBody(response);
                if (HandleSpecialHttpStatusCodes(url, statusCode, out result, reportDisconnect: true))
                {
                    return new KeyValuePair<RestApiStatus, string>(result, body);
                }
                if (statusCode == HttpStatusCode.InternalServerError)
                {
                    result = new RestApiStatus(false, RestApiError.InternalServerError, statusCode);
                    return new KeyValuePair<RestApiStatus, string>(result, body);
                }
                if ((int)statusCode < 200 || (int)statusCode >= 400)
                {
                    _logger.LogError("Received bad status code (" + statusCode.ToString() + ") from REST api", Array.Empty<object>());
                    result = new RestApiStatus(false, RestApiError.NetworkError, statusCode);
                    return new KeyValuePair<RestApiStatus, string>(result, body);
                }
                result = new RestApiStatus(true);
                return new KeyValuePair<RestApiStatus, string>(result, body);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to send a REST API request", ex);
                result = new RestApiStatus(false, RestApiError.UnknownError, HttpStatusCode.Unused);
                return new KeyValuePair<RestApiStatus, string>(result, string.Empty);
            }
        }

        /// <summary>
        /// Returns the whole body as text, or an empty string if the stream can't be read. It never
        /// throws, so callers always get a non-null string.
        /// </summary>
        private async Task<string> TryReadingResponseBody(HttpWebResponse httpWebResponse)
        {
            try
            {
                using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream()))
                {
                    return await streamReader.ReadToEndAsync();
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to read response", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Posts a multipart form through a new HttpClient, so headers go on DefaultRequestHeaders.
        /// Special statuses return a null body, unlike the other methods, and other outcomes follow
        /// PutAsync's mapping. Exceptions from sending are not caught here and reach the caller.
        /// </summary>
        public async Task<KeyValuePair<RestApiStatus, string>> SubmitFormAsync(string url, MultipartFormDataContent form, bool includeAuthorizationHeader = true)
        {
            RestApiStatus restApiStatus = new RestApiStatus(false, RestApiError.Disconnected, HttpStatusCode.OK);

            HttpClient httpClient = new HttpClient();
            HttpRequestHeaders headers = httpClient.DefaultRequestHeaders;

            var token = _delegate.GetToken();
            // The delegate's token is passed as the header's scheme with no parameter, so it
            // becomes the whole Authorization value. When includeAuthorizationHeader is false the
            // header is left out even if a token exists.
            if (includeAuthorizationHeader && !string.IsNullOrEmpty(token))
            {
                headers.Authorization = new AuthenticationHeaderValue(token);
            }
            headers.Add(kHeaderUserAgent, UserAgents.IxneviaClientUserAgent);
            HttpResponseMessage response = null;
            if (_config != null)
            {
                // A malformed Referrer makes the Uri constructor throw. The error is logged and
                // the form is sent without a referrer.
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
                    foreach (KeyValuePair<string, string> keyValuePair in _config.CustomHeaders)
                    {
                        headers.Add(keyValuePair.Key, keyValuePair.Value);
                    }
                }
            }

            response = await httpClient.PostAsync(url, form);

            if (HandleSpecialHttpStatusCodes(url, response.StatusCode, out restApiStatus))
            {
                return new KeyValuePair<RestApiStatus, string>(restApiStatus, null);
            }
            string json = await response.Content.ReadAsStringAsync();
            httpClient.Dispose();
            HttpStatusCode statusCode = response.StatusCode;
            if (statusCode == HttpStatusCode.InternalServerError)
            {
                return new KeyValuePair<RestApiStatus, string>(new RestApiStatus(false, RestApiError.InternalServerError, statusCode), json);
            }
            if ((int)statusCode < 200 || (int)statusCode >= 400)
            {
                _logger.LogError("Received bad status code (" + statusCode.ToString() + ") from REST api", Array.Empty<object>());
                return new KeyValuePair<RestApiStatus, string>(new RestApiStatus(false, RestApiError.NetworkError, statusCode), json);
            }
            // Statuses from 200 to 399 count as success here.
            return new KeyValuePair<RestApiStatus, string>(new RestApiStatus(true), json);
        }

        /// <summary>
        /// Wraps the BeginGetResponse/EndGetResponse pair in a Task. HttpWebRequest throws
        /// WebException for error statuses such as 404 or 500, and returning the attached response
        /// lets callers read that status and body. Null means there was no HTTP response at all,
        /// such as a connection failure, or the response was not an HttpWebResponse.
        /// </summary>
        private async Task<HttpWebResponse> PerformRequest(HttpWebRequest request)
        {
            try
            {
                var resp = await Task<WebResponse>.Factory.FromAsync(
                    request.BeginGetResponse, request.EndGetResponse, request);
                return resp as HttpWebResponse;
            }
            catch (WebException wex)
            {
                if (wex.Response == null)
                {
                    _logger.LogErrorEx("Failed to send a HTTP '" + request?.RequestUri?.ToString() + "' request", wex);
                    return null;
                }
                return wex.Response as HttpWebResponse;
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to send a HTTP '" + request?.RequestUri?.ToString() + "' request", ex);
                return null;
            }
        }

        /// <summary>
        /// Builds a request that sends and accepts JSON and carries the client user agent. The
        /// token goes into Authorization exactly as given, so callers supply any scheme prefix, and
        /// a null or empty token leaves the header out. The config's referrer and custom headers
        /// are added last.
        /// </summary>
        private HttpWebRequest CreateWebRequest(string url, string method, string token)
        {
            HttpWebRequest request = (WebRequest.Create(new Uri(url)) as HttpWebRequest);
            request.Method = method;
            request.ContentType = kContentType;
            request.Accept = kContentType;
            request.UserAgent = UserAgents.IxneviaClientUserAgent;
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Add(kHeaderAuthorization, token);
            }
            if (_config == null)
            {
                return request;
            }

            if (!string.IsNullOrEmpty(_config.Referrer))
                request.Referer = _config.Referrer;

            if (_config.CustomHeaders != null)
            {
                foreach (KeyValuePair<string, string> customHeader in _config.CustomHeaders)
                {
                    request.Headers.Add(customHeader.Key, customHeader.Value);
                }
            }
            return request;
        }

        /// <summary>
        /// Returns true with status set for 401, 400, 404 and 403, and otherwise returns false with
        /// status null. A 401 always calls Disconnect, while a 400 does so only when
        /// reportDisconnect is true, though both report Disconnected. A 404 yields NotFound and
        /// logs at info level, and a 403 yields Forbidden; neither disconnects.
        /// </summary>
        private bool HandleSpecialHttpStatusCodes(string url, HttpStatusCode statusCode, out RestApiStatus status, bool reportDisconnect = true)
        {
            status = null;
            if (statusCode == HttpStatusCode.Unauthorized)
            {
                _logger.LogError("Received 401 from REST api - disconnecting... (" + url + ")", Array.Empty<object>());
                _delegate.Disconnect();
                status = new RestApiStatus(false, RestApiError.Disconnected, statusCode);
                return true;
            }
            if (statusCode == HttpStatusCode.BadRequest)
            {
                _logger.LogError("Received 400 from REST api - disconnecting... (" + url + ")", Array.Empty<object>());
                if (reportDisconnect)
                {
                    _delegate.Disconnect();
                }
                status = new RestApiStatus(false, RestApiError.Disconnected, statusCode);
                return true;
            }
            if (statusCode == HttpStatusCode.NotFound)
            {
                _logger.LogInfo("Requested item from REST api not found (" + url + ")", Array.Empty<object>());
                status = new RestApiStatus(false, RestApiError.NotFound, statusCode);
                return true;
            }
            if (statusCode == HttpStatusCode.Forbidden)
            {
                _logger.LogError("Received 403 from REST api (" + url + ")", Array.Empty<object>());
                status = new RestApiStatus(false, RestApiError.Forbidden, statusCode);
                return true;
            }
            return false;
        }
    }
}
