/*
 * Wraps the Gfycat v1 REST API with JSON response types for new uploads and encoding status, plus
 * a client that fetches the signed-in user, creates gfycat records, polls their status and posts
 * files to the filedrop host. All HTTP traffic goes through one RestApiRequest, which is handed
 * this object as its delegate. SetToken resets state, stores a non-empty token and starts a
 * background login. That login reports OnLoggingIn, then either OnLoggedIn with the user or falls
 * back to Disconnect. Each request method pairs an ApiStatus with the parsed body, or with null
 * when the call fails, the body is empty or parsing throws. UploadGfycatAsync needs a NewGfycat,
 * whose Gfyname becomes both the form key and the file name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixnevia.Social.Common;
using Ixnevia.Social.Common.Video;
using System.IO;
using System.Threading;
using System.Net.Http;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;

namespace Ixnevia.Social.Gfycat.Api
{
    /// <summary>
    /// Result of creating a gfycat record. UploadGfycatAsync reuses Gfyname when it posts the file
    /// to the filedrop host.
    /// </summary>
    public class NewGfycat
    {
        [JsonProperty(PropertyName = "isOk")]
        public bool Ok { get; set; }
        [JsonProperty(PropertyName = "gfyname")]
        public string Gfyname { get; set; }
        [JsonProperty(PropertyName = "secret")]
        public string Secret { get; set; }
        [JsonProperty(PropertyName = "uploadType")]
        public string UploadType { get; set; }

        public override string ToString()
        {
            return Gfyname;
        }
    }

    /// <summary>
    /// Encoding state of a gfycat as read from the status endpoint. The helper methods compare Task
    /// against exact, case-sensitive strings.
    /// </summary>
    public class GfycatStatus
    {
        public class ErrorMessage
        {
            [JsonProperty(PropertyName = "code")]
            public int Code { get; set; }

            [JsonProperty(PropertyName = "description")]
            public string Description { get; set; }
        }

        [JsonProperty(PropertyName = "task")]
        public string Task { get; set; }

        [JsonProperty(PropertyName = "errorMessage")]
        public ErrorMessage Error { get; set; }

        /// <summary>
        /// Task must be non-null here. A response without a task field leaves it null, and the
        /// Equals call would then throw NullReferenceException.
        /// </summary>
        public bool Encoding()
        {
            return Task.Equals("encoding");
        }

        public bool Complete()
        {
            return Task.Equals("complete");
        }

        /// <summary>
        /// Decided by Task alone. The Error object, when present, carries the code and description.
        /// </summary>
        public bool HasError()
        {
            return Task.Equals("error");
        }

        public override string ToString()
        {
            return Task;
        }

    }

    /// <summary>
    /// Stateful client: it holds the current token and a connected flag that gate Disconnect, and
    /// it reports login progress through the IGfycatApiDelegate.
    /// </summary>
    public class GfycatApi : IGfycatApi, IRestApiRequestDelegate
    {
        // -------------------------------------------------------------------------------------------
        // URLs
        // -------------------------------------------------------------------------------------------
        const string kUrlGfycatFiledrop  = "https://filedrop.gfycat.com";
        /// <summary>
        /// The relative paths below are appended to this prefix. The status path takes the gfy name
        /// through string.Format.
        /// </summary>
        const string kUrlPrefix          = "https://api.gfycat.com/v1/";
        const string kUrlUserInfo        = "me";
        const string kUrlNewGfycat       = "gfycats";
        const string kUrlGfycatStatus    = "gfycats/fetch/status/{0}";

        // -------------------------------------------------------------------------------------------
        // Members
        // -------------------------------------------------------------------------------------------
        private IGfycatApiDelegate _delegate;
        private RestApiRequest     _apiRequests;

        /// <summary>
        /// An empty string means no token. CurrentToken exposes the raw value, without the Bearer
        /// prefix that GetToken adds.
        /// </summary>
        private string _currentToken = string.Empty;
        /// <summary>
        /// Starts as true, so calling Disconnect before any login returns early and never raises
        /// OnLoggedOut.
        /// </summary>
        private bool _disconnected = true;
        private static readonly ILogger _logger = LogHelper.GetLogger();

        public string CurrentToken => _currentToken;


        // -------------------------------------------------------------------------------------------
        // Public API
        // -------------------------------------------------------------------------------------------
        public GfycatApi(IGfycatApiDelegate apiDelegate)
        {
            _delegate    = apiDelegate;
            _apiRequests = new RestApiRequest(this);
        }

        /// <summary>
        /// Sends a GET to the user endpoint. If the request fails or the body is empty, the
        /// request's own status comes back with a null user. If parsing throws, the original status
        /// is replaced by a generic UnknownError failure.
        /// </summary>
        public async Task<KeyValuePair<ApiStatus, GfycatUser>> GetUserInfoAsync()
        {
            string uri = kUrlPrefix + kUrlUserInfo;

            var response = await _apiRequests.GetAsync(uri);
            if (!response.Key.Success ||
                String.IsNullOrEmpty(response.Value.Body))
            {
                return new KeyValuePair<ApiStatus, GfycatUser>(response.Key, null);
            }

            try
            {
                var gfycatUser = JsonUtils.Deserialize<GfycatUser>(response.Value.Body);
                return new KeyValuePair<ApiStatus, GfycatUser>(response.Key, gfycatUser);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx($"Failed to parse a Gfycat User response", ex);
            }

            // Reached only when deserialization threw.
            var status = ApiStatus.Create(false, ApiStatus.Error.UnknownError);
            return new KeyValuePair<ApiStatus, GfycatUser>(status, null);
        }

        public async Task<KeyValuePair<ApiStatus, NewGfycat>> NewGfycatAsync(GfycatCreateParams info)
        {
            string uri = kUrlPrefix + kUrlNewGfycat;
            // The request body is the JSON form of the create parameters.
            string jsonBody = JsonUtils.Serialize(info);

            var response = await _apiRequests.PostAsync(uri, jsonBody);
            if (String.IsNullOrEmpty(response.Value.Body) ||
                !response.Key.Success)
            {
                return new KeyValuePair<ApiStatus, NewGfycat>(response.Key, null);
            }

            try
            {
                var newGfycat = JsonUtils.Deserialize<NewGfycat>(response.Value.Body);
                return new KeyValuePair<ApiStatus, NewGfycat>(response.Key, newGfycat);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx($"Failed to parse a New Gfycat response", ex);
            }

            var status = ApiStatus.Create(false, ApiStatus.Error.UnknownError);
            return new KeyValuePair<ApiStatus, NewGfycat>(status, null);
        }

        public async Task<KeyValuePair<ApiStatus, GfycatStatus>> GetGfyStatus(string gfyName)
        {
            string uri = kUrlPrefix + string.Format(kUrlGfycatStatus, gfyName);

            var response = await _apiRequests.GetAsync(uri);
            if (!response.Key.Success ||
                String.IsNullOrEmpty(response.Value.Body))
            {
                return new KeyValuePair<ApiStatus, GfycatStatus>(response.Key, null);
            }

            try
            {
                var gfycatStatus = JsonUtils.Deserialize<GfycatStatus>(response.Value.Body);
                return new KeyValuePair<ApiStatus, GfycatStatus>(response.Key, gfycatStatus);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx($"Failed to parse a Gfycat User response", ex);
            }

            var status = ApiStatus.Create(false, ApiStatus.Error.UnknownError);
            return new KeyValuePair<ApiStatus, GfycatStatus>(status, null);
        }

        /// <summary>
        /// Clear runs first so that any earlier token is dropped. A null or empty token therefore
        /// leaves the client logged out, without calling OnLoggedOut. The login is started but not
        /// awaited, so this method returns before the user lookup finishes.
        /// </summary>
        public void SetToken(string token)
        {
            Clear();
            if (String.IsNullOrEmpty(token))
            {
                return;
            }

            _currentToken = token;
            StartLoginAsync();
        }

        /// <summary>
        /// Builds a multipart form with a "key" field and a "file" part, both named after the gfy
        /// name, and posts it to the filedrop host. Cancellation propagates to the caller. Any
        /// other exception is logged and reported as an UnknownError status.
        /// </summary>
        public async Task<ApiStatus> UploadGfycatAsync(FileInfo asset, NewGfycat newGfycat, CancellationToken? token)
        {
            try
            {
                _logger.LogInfo($"Sending file to Gfycat {newGfycat.Gfyname} - {asset.FullName} ...");

                var content = new MultipartFormDataContent();
                content.Add(new StringContent(newGfycat.Gfyname), "key");

                // The whole file is loaded into memory before sending.
                byte[] data = File.ReadAllBytes(asset.FullName);
                content.Add(new ByteArrayContent(data), "file", newGfycat.Gfyname);

                var response = await _apiRequests.SubmitFormAsync(kUrlGfycatFiledrop, content, token);
                return response.Key;
            }
            catch (OperationCanceledException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx($"Failed to send file to Gfycat server", ex);
            }

            return ApiStatus.Create(false, ApiStatus.Error.UnknownError);
        }

        /// <summary>
        /// For example, a stored token "t" yields "Bearer t".
        /// </summary>
        public string GetToken()
        {
            if (String.IsNullOrEmpty(_currentToken))
            {
                return string.Empty;
            }

            // As defined by the Gfycat API...
            return "Bearer " + _currentToken;
        }

        /// <summary>
        /// The _disconnected guard means OnLoggedOut fires at most once per login, because Clear
        /// sets the flag back to true.
        /// </summary>
        public void Disconnect()
        {
            if (_disconnected)
            {
                return;
            }

            Clear();
            _delegate.OnLoggedOut();
        }

        // -------------------------------------------------------------------------------------------
        // Logic
        // -------------------------------------------------------------------------------------------
        private void Clear()
        {
            // Resets to the initial logged-out state without notifying the delegate. Callers
            // decide whether OnLoggedOut should follow.
            _currentToken = string.Empty;
            _disconnected = true;
        }

        /// <summary>
        /// async void, so callers cannot await it or observe its exceptions.
        /// </summary>
        private async void StartLoginAsync()
        {
            _delegate.OnLoggingIn();
            // The client is marked connected before the lookup so that a failed lookup can go
            // through Disconnect. Otherwise Disconnect would return early and skip OnLoggedOut.
            _disconnected = false;

            var userInfo = await GetUserInfoAsync();
            if (!userInfo.Key.Success)
            {
                // Clears the token and notifies the delegate of the logout.
                Disconnect();
                return;
            }

            var gfycatUser = userInfo.Value;
            // A successful status with an empty body gives a null user here.
            _delegate.OnLoggedIn(gfycatUser);
        }
    }
}
