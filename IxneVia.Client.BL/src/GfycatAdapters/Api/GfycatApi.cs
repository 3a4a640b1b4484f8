/*
 * Talks to the Gfycat REST API: it logs in with a bearer token, fetches the user, creates a gfy
 * entry, uploads its file to the file-drop host and reads its encoding status. The class is its
 * own RestApiRequest delegate and exposes the token through GetToken. Each request method pairs an
 * ApiStatus with a parsed response, and the response is null when the request failed, the body was
 * empty or parsing threw. Login state lives in _currentToken and _disconnected, and the
 * IGfycatApiDelegate hears about logging in, logged in and logged out.
 */
using Newtonsoft.Json;
using IxneVia.Client.BL.SocialAdapters.Common;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace IxneVia.Client.BL.GfycatAdapters.Api
{
    public class GfycatApi : IGfycatApi, IRestApiRequestDelegate
    {
        private readonly static ILogger _logger = LogHelper.GetLogger();

        private const string kUrlGfycatFiledrop = "https://filedrop.gfycat.com";
        private const string kUrlPrefix = "https://api.gfycat.com/v1/";

        private const string kUrlUserInfo = "me";
        private const string kUrlNewGfycat = "gfycats";
        /// <summary>
        /// {0} takes the gfy name in GetGfyStatus, so name abc gives gfycats/fetch/status/abc after
        /// the API prefix.
        /// </summary>
        private const string kUrlGfycatStatus = "gfycats/fetch/status/{0}";

        private IGfycatApiDelegate _delegate;
        private RestApiRequest _apiRequests;

        /// <summary>
        /// Empty means no session, and GetToken then yields an empty string instead of a header
        /// value.
        /// </summary>
        private string _currentToken = string.Empty;
        /// <summary>
        /// Starts true so that Disconnect before any login returns early and raises no OnLoggedOut;
        /// StartLoginAsync sets it false.
        /// </summary>
        private bool _disconnected = true;

        /// <summary>
        /// The raw token, without the Bearer prefix that GetToken adds.
        /// </summary>
        public string CurrentToken
        {
            get { return _currentToken; }
        }

        public GfycatApi(IGfycatApiDelegate apiDelegate)
        {
            _delegate = apiDelegate;
            _apiRequests = new RestApiRequest(this);
        }

        /// <summary>
        /// GETs the profile of the user the token belongs to. The returned key is the request's own
        /// status unless JSON parsing throws; then it becomes a failed UnknownError status and the
        /// exception is logged.
        /// </summary>
        public async Task<KeyValuePair<ApiStatus, GfycatUser>> GetUserInfoAsync()
        {
            string uri = kUrlPrefix + kUrlUserInfo;

            KeyValuePair<ApiStatus, ApiResponse> response =
                await _apiRequests.GetAsync(uri);

            if (!response.Key.Success || String.IsNullOrEmpty(response.Value.Body))
            {
                // Currently, no other request will finish with success - so
                // the response is null
                //
                return new KeyValuePair<ApiStatus, GfycatUser>(response.Key, null);
            }

            try
            {
                GfycatUser info = JsonUtils.Deserialize<GfycatUser>(response.Value.Body);
                return new KeyValuePair<ApiStatus, GfycatUser>(response.Key, info);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to parse a Gfycat User response", e);
                ApiStatus status = ApiStatus.Create(false, ApiStatus.Error.UnknownError);
                return new KeyValuePair<ApiStatus, GfycatUser>(status, null);
            }

        }


        /// <summary>
        /// POSTs the creation parameters as JSON; the returned NewGfycat carries the Gfyname that
        /// UploadGfycatAsync uses as both the form key and the file name.
        /// </summary>
        public async Task<KeyValuePair<ApiStatus, NewGfycat>> NewGfycatAsync(
            VideoPage.GfycatCreateParams info)
        {
            string uri = kUrlPrefix + kUrlNewGfycat;

            string body = JsonUtils.Serialize(info);

            KeyValuePair<ApiStatus, ApiResponse> response =
                await _apiRequests.PostAsync(uri, body);

            if (String.IsNullOrEmpty(response.Value.Body) || !response.Key.Success)
            {
                // Currently, no other request will finish with success - so
                // the response is null
                //
                return new KeyValuePair<ApiStatus, NewGfycat>(response.Key, null);
            }

            try
            {
                NewGfycat info2 = JsonUtils.Deserialize<NewGfycat>(response.Value.Body);
                return new KeyValuePair<ApiStatus, NewGfycat>(response.Key, info2);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to parse a New Gfycat response", e);
                ApiStatus status = ApiStatus.Create(false, ApiStatus.Error.UnknownError);
                return new KeyValuePair<ApiStatus, NewGfycat>(status, null);
            }
        }

        /// <summary>
        /// Reads the status of one gfy, with the same failure handling as GetUserInfoAsync: a
        /// failed status or empty body gives a null value, and a parse error gives UnknownError.
        /// </summary>
        public async Task<KeyValuePair<ApiStatus, GfycatStatus>> GetGfyStatus(string gfyName)
        {
            string uri = kUrlPrefix + String.Format(kUrlGfycatStatus, gfyName);

            KeyValuePair<ApiStatus, ApiResponse> response =
                await _apiRequests.GetAsync(uri);

            if (!response.Key.Success || String.IsNullOrEmpty(response.Value.Body))
            {
                // Currently, no other request will finish with success - so
                // the response is null
                //
                return new KeyValuePair<ApiStatus, GfycatStatus>(response.Key, null);
            }

            try
            {
                GfycatStatus info = JsonUtils.Deserialize<GfycatStatus>(response.Value.Body);
                return new KeyValuePair<ApiStatus, GfycatStatus>(response.Key, info);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to parse a Gfycat User response", e);
                ApiStatus status = ApiStatus.Create(false, ApiStatus.Error.UnknownError);
                return new KeyValuePair<ApiStatus, GfycatStatus>(status, null);
            }

        }

        /// <summary>
        /// Clears the old session first without raising OnLoggedOut, so a null or empty token just
        /// leaves the API logged out. A non-empty token is stored before login starts, because the
        /// login request needs it; login is started but not awaited.
        /// </summary>
        public void SetToken(string token)
        {
            Clear();

            if (String.IsNullOrEmpty(token))
                return;

            _currentToken = token;
            StartLoginAsync();
        }


        /// <summary>
        /// Reads the whole file into memory and posts it as a multipart form whose key field and
        /// file name are both the gfy name, with useToken set to false. Any exception, including a
        /// missing file or a null newGfycat, is logged and returned as a failed UnknownError
        /// status.
        /// </summary>
        public async Task<ApiStatus> UploadGfycatAsync(FileInfo asset, NewGfycat newGfycat)
        {
            try
            {
                _logger.LogInfo(String.Format("Sending file to Gfycat {0} - {1} ...", 
                    newGfycat.Gfyname, asset.FullName));

                var formData = new MultipartFormDataContent();
                formData.Add(new StringContent(newGfycat.Gfyname), "key");

                byte[] data = System.IO.File.ReadAllBytes(asset.FullName);

                formData.Add(new ByteArrayContent(data), "file", newGfycat.Gfyname);

                return
                    (await _apiRequests.SubmitFormAsync(kUrlGfycatFiledrop, formData, useToken: false)).Key;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to send file to Gfycat server", e);
                return ApiStatus.Create(false, ApiStatus.Error.UnknownError);
            }
        }

        /// <summary>
        /// Example: token abc123 yields "Bearer abc123"; with no token it returns an empty string,
        /// not null.
        /// </summary>
        public string GetToken()
        {
            if (String.IsNullOrEmpty(_currentToken))
                return String.Empty;

            return "Bearer " + _currentToken;
        }

        /// <summary>
        /// After Clear sets _disconnected, further calls return early, so OnLoggedOut is raised
        /// once per login.
        /// </summary>
        public void Disconnect()
        {
            if (_disconnected)
                return;

            Clear();
            _delegate.OnLoggedOut();
        }


        private void Clear()
        {
            _currentToken = String.Empty;
            _disconnected = true;
        }

        /// <summary>
        /// _disconnected is cleared before the user request so that a failed fetch can pass
        /// Disconnect's check and raise OnLoggedOut; on success OnLoggedIn receives the parsed
        /// user.
        /// </summary>
        private async void StartLoginAsync()
        {
            _delegate.OnLoggingIn();

            _disconnected = false;

            KeyValuePair<ApiStatus, GfycatUser> userResponse = await GetUserInfoAsync();
            if (!userResponse.Key.Success)
            {
                Disconnect();
                return;
            }

            GfycatUser userInfo = userResponse.Value;

            _delegate.OnLoggedIn(userInfo);
        }


    }

    // ========== API RESPONSE SCHEMES ============

    public class GfycatStatus
    {
        [JsonProperty("task")]
        public string Task { get; set; }

        /// <summary>
        /// These compare Task with ordinal string equality, so a differently cased value matches
        /// none of them, and a null Task makes them throw.
        /// </summary>
        public bool Encoding() { return Task.Equals("encoding"); }
        public bool Complete() { return Task.Equals("complete"); }
        public bool HasError() { return Task.Equals("error"); }

        public class ErrorMessage
        {
            [JsonProperty("code")]
            public int Code { get; set; }

            [JsonProperty("description")]
            public string Description { get; set; }
        }

        /// <summary>
        /// Filled from the errorMessage object, with its numeric code and description.
        /// </summary>
        [JsonProperty("errorMessage")]
        public ErrorMessage Error { get; set; }

        public override string ToString()
        {
            return Task;
        }
    }

    public class NewGfycat
    {
        /// <summary>
        /// Maps the JSON isOk flag.
        /// </summary>
        [JsonProperty("isOk")]
        public bool Ok { get; set; }

        [JsonProperty("gfyname")]
        public string Gfyname { get; set; }

        [JsonProperty("secret")]
        public string Secret { get; set; }

        [JsonProperty("uploadType")]
        public string UploadType { get; set; }

        public override string ToString()
        {
            return Gfyname;
        }
    }

    public class GfycatUser
    {
        [JsonProperty("userid")]
        public string Id { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("emailVerified")]
        public bool EmailVerified { get; set; }

        [JsonProperty("profileImageUrl")]
        public string Avatar { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("canonicalUsername")]
        public string CanonicalUsername { get; set; }

        [JsonProperty("views")]
        public int Views { get; set; }

        [JsonProperty("followers")]
        public int Followers { get; set; }

        [JsonProperty("following")]
        public int Following { get; set; }

        [JsonProperty("publishedGfycats")]
        public int PublishedGfycats { get; set; }

        [JsonProperty("totalGfycats")]
        public int TotalGfycats { get; set; }

        [JsonProperty("url")]
        public string ProfilePage { get; set; }

        public override string ToString()
        {
            return String.Format("@{0}", CanonicalUsername);
        }
    }
}
