/*
 * Talks to the Google user-profile and YouTube Data endpoints through one RestApiRequest, which is
 * created with this object as its request delegate. SetToken stores a token and starts an
 * asynchronous login that fetches the user's profile and reports the result to an
 * IYouTubeApiDelegate. PostVideo runs Google's resumable upload: a POST of the metadata returns a
 * session URI, a PUT sends the whole file, and after a failed PUT a status query finds how far the
 * server got so that the rest is sent once more. CurrentToken and _disconnected are the login
 * state that Clear, StartLoginAsync and Disconnect share. When a public call fails, its ApiStatus
 * has Success false and its value is null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxneVia.Client.BL.AccountServices;
using IxneVia.Client.BL.SocialAdapters.Common;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Web;

namespace IxneVia.Client.BL.YouTubeAdapters.Api
{
    public class YouTubeApi : IYouTubeApi, IRestApiRequestDelegate
    {
        private const string kYouTubeVideoUrl = "https://youtube.com/watch?v={0}";
        private const string kYouTubeChannelsUrl = "https://www.googleapis.com/youtube/v3/channels?part={0}&mine=true";
        private const string kGoogleUserProfileUrl = "https://www.googleapis.com/oauth2/v1/userinfo?alt=json";
        private const string kYouTubeUploadVideoUrl = "https://www.googleapis.com/upload/youtube/v3/videos?uploadType=resumable&part={0}";
        /// <summary>
        /// These parts are used for two requests: the channels query and the upload initiation.
        /// </summary>
        private const string kUploadPartsInit = "snippet,status";

        /// <summary>
        /// The X-Upload headers announce the size and type of the bytes that will follow. Location,
        /// Range, Retry-After and Content-Range are the headers that the resumable-upload steps
        /// read or send.
        /// </summary>
        private const string kHeaderGoogleContentLength = "X-Upload-Content-Length";
        private const string kHeaderGoogleContentType = "X-Upload-Content-Type";
        private const string kHeaderUploadLocationUri = "Location";
        private const string kHeaderUploadRange = "Range";
        private const string kHeaderUploadRetryAfter = "Retry-After";
        private const string kHeaderUploadContentRange = "Content-Range";

        private static readonly ILogger _logger = LogHelper.GetLogger(false);

        /// <summary>
        /// This delegate receives the OnLoggingIn, OnLoggedIn and OnLoggedOut callbacks.
        /// </summary>
        private IYouTubeApiDelegate _delegate;

        public string CurrentToken { get; private set; }

        private RestApiRequest _apiRequest;

        public YouTubeApi(IYouTubeApiDelegate apiDelegate)
        {
            _delegate = apiDelegate;
            // A single request object, configured by default, serves every call, and this instance
            // acts as its delegate.
            _apiRequest = new RestApiRequest(this, new RestApiRequestConfig());
        }

        public void SetToken(string token)
        {
            // Clear sets _disconnected without calling OnLoggedOut, so replacing a token raises no
            // logout callback.
            this.Clear();

            // A null or empty token leaves the object cleared and starts no login.
            if (String.IsNullOrEmpty(token))
            {
                return;
            }

            CurrentToken = token;

            StartLoginAsync();
        }

        /// <summary>
        /// Formats the current token as a Bearer credential. For example, the token abc gives
        /// "Bearer abc".
        /// </summary>
        public string GetToken()
        {
            return String.Format("Bearer {0}", CurrentToken);
        }

        private void Clear()
        {
            CurrentToken = String.Empty;
            _disconnected = true;
        }

        /// <summary>
        /// This method is async void, so SetToken returns at once and learns the outcome only
        /// through the delegate callbacks.
        /// </summary>
        private async void StartLoginAsync()
        {
            _delegate.OnLoggingIn();
            // _disconnected must be reset before the profile request. Otherwise the Disconnect
            // call on failure would return early and OnLoggedOut would never fire.
            _disconnected = false;

            KeyValuePair<ApiStatus, YouTubeUser> userInfoResult = await GetUserInfoAsync();
            if (!userInfoResult.Key.Success)
            {
                Disconnect();
                return;
            }

            YouTubeUser userInfo = userInfoResult.Value;

            _delegate.OnLoggedIn(userInfo);
        }

        /// <summary>
        /// This method is idempotent. It notifies the delegate only once after each login attempt,
        /// and it does nothing before the first login.
        /// </summary>
        public void Disconnect()
        {
            if (_disconnected)
                return;

            this.Clear();
            _delegate.OnLoggedOut();
        }

        /// <summary>
        /// The field starts as true, so a Disconnect call made before any login has no effect.
        /// </summary>
        private bool _disconnected = true;

        #region Api

        /// <summary>
        /// Sends a plain GET to any URL with a default configuration and returns the raw status and
        /// response.
        /// </summary>
        internal async Task<KeyValuePair<ApiStatus, ApiResponse>> PerformApiRequest(string url)
        {
            return await _apiRequest.GetAsync(url, null);
        }

        public async Task<KeyValuePair<ApiStatus, YouTubeUser>> GetUserInfoAsync()
        {
            var userExtra = await _apiRequest.GetAsync(kGoogleUserProfileUrl, null);
            if (!userExtra.Key.Success)
            {
                // The error code of the transport failure is kept, so callers can tell network or
                // auth errors apart.
                return new KeyValuePair<ApiStatus, YouTubeUser>(ApiStatus.Create(false, userExtra.Key.ErrorCode), null);
            }

            // A body that does not deserialize into a user is reported as UnknownError, even
            // though the HTTP call succeeded.
            var user = JsonUtils.Deserialize<YouTubeUser>(userExtra.Value.Body);
            if (user == null)
            {
                return new KeyValuePair<ApiStatus,YouTubeUser>(ApiStatus.Create(false, ApiStatus.Error.UnknownError),null);
            }
          
            return new KeyValuePair<ApiStatus, YouTubeUser>(ApiStatus.Create(true, ApiStatus.Error.Ok), user);
        }

        public async Task<KeyValuePair<ApiStatus, List<YouTubeChannel>>> GetUserChannelsAsync()
        {
            // mine=true limits the result to the channels of the authenticated user. The parts go
            // into the query string without URL-encoding here.
            var channelsRes = await _apiRequest.GetAsync(String.Format(kYouTubeChannelsUrl, kUploadPartsInit), null);
            if (!channelsRes.Key.Success)
            {
                _logger.LogError("Failed to get user channels");
                return new KeyValuePair<ApiStatus, List<YouTubeChannel>>(channelsRes.Key, null);
            }

            JObject responseBody = JsonUtils.Deserialize<JObject>(channelsRes.Value.Body);
            if (responseBody == null)
            {
                _logger.LogError("Failed to deserialize user channels");
                return new KeyValuePair<ApiStatus, List<YouTubeChannel>>(ApiStatus.Create(false, ApiStatus.Error.UnknownError), null);
            }

            // Parse responses
            List<YouTubeChannel> channels = null;
            try
            {
                // If "items" is absent, the null ToString throws, and malformed items throw too.
                // Both cases are caught below.
                channels = JsonUtils.Deserialize<List<YouTubeChannel>>(responseBody["items"].ToString());
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to deserialize YouTube channels", ex);
            }
            // Success is reported even when the items could not be parsed, and the list is then
            // null. Callers must check the list as well as the status.
            return new KeyValuePair<ApiStatus, List<YouTubeChannel>>(ApiStatus.Create(true, ApiStatus.Error.Ok), channels);
        }

        /// <summary>
        /// Runs three steps in order: initiating the upload returns the session URI, the file is
        /// uploaded to that URI, and the returned JSON gives the video id. Any step that fails ends
        /// the call with that step's status.
        /// </summary>
        public async Task<KeyValuePair<ApiStatus, string>> PostVideo(YouTubeShareParams shareParams)
        {
            // Upload the video
            KeyValuePair<ApiStatus, string> initUploadRes = await InitiateVideoUploadRequest(shareParams);
            if (!initUploadRes.Key.Success)
            {
                _logger.LogError("Failed to initiate YouTube upload", initUploadRes.Key.ErrorCode);
                return new KeyValuePair<ApiStatus, string>(initUploadRes.Key, null);
            }

            string uploadUrl = initUploadRes.Value;

            KeyValuePair<ApiStatus, string> uploadFileRes = await UploadVideoFile(shareParams, uploadUrl);
            if (!uploadFileRes.Key.Success)
            {
                _logger.LogError(String.Format("Video upload has failed for:\n{0}", JsonUtils.Serialize(shareParams)));
                return new KeyValuePair<ApiStatus, string>(uploadFileRes.Key, null);
            }

            // This result is shared by both parse failures that come after a successful upload.
            var invalidDataRes = new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.UnknownError), null);

            JObject responseBody = JsonUtils.Deserialize<JObject>(uploadFileRes.Value);
            if (responseBody == null)
            {
                _logger.LogError("Failed to deserialize upload result");
                return invalidDataRes;
            }

            // Retrieve the video url
            string videoId = responseBody["id"].ToString();
            if (String.IsNullOrEmpty(videoId))
            {
                _logger.LogError("Upload result did not contain video ID");
                return invalidDataRes;
            }

            // The id fills the watch-URL template. For example, the id abc123 becomes the watch
            // link ending in v=abc123.
            string videoUrl = String.Format(kYouTubeVideoUrl, videoId);
            return new KeyValuePair<ApiStatus, string>(uploadFileRes.Key, videoUrl);
        }

        /// <summary>
        /// Starts a resumable upload session by POSTing the video resource as JSON. Google answers
        /// with the session URI in the Location header, and every later PUT goes to that URI.
        /// </summary>
        private async Task<KeyValuePair<ApiStatus, string>> InitiateVideoUploadRequest(YouTubeShareParams shareParams)
        {
            // UrlEncode turns the comma in "snippet,status" into %2C.
            String url = String.Format(kYouTubeUploadVideoUrl, HttpUtility.UrlEncode(kUploadPartsInit));

            string bodyContent = JsonUtils.Serialize(CreateVideoResource(shareParams));

            // The declared length must match the file that is uploaded later, so it is taken from
            // the same FileInfo.
            var requestArgs = new RestApiRequestConfig
            {
                CustomHeaders = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>(kHeaderGoogleContentLength, shareParams.Asset.Length.ToString()),
                    new KeyValuePair<string, string>(kHeaderGoogleContentType, "video/*")
                }
            };

            KeyValuePair<ApiStatus, ApiResponse> uploadRes = await _apiRequest.PostAsync(url, bodyContent, requestArgs);
            if (!uploadRes.Key.Success)
            {
                // A failure whose body mentions quotaExceeded is reported as a YouTubeApiStatus
                // with QuotaLimitReached. Other failures keep the original status.
                if (IsQuotaLimitReached(uploadRes))
                {
                    return new KeyValuePair<ApiStatus, string>(YouTubeApiStatus.Create(false, YouTubeApiStatus.YouTubeErrorCodes.QuotaLimitReached), null);
                }
                else
                {
                    return new KeyValuePair<ApiStatus, string>(uploadRes.Key, null);
                }
            }

            // The WebHeaderCollection indexer returns null for a missing header, so this checks
            // for a session URI before anything uses it.
            if (uploadRes.Value.Headers == null || uploadRes.Value.Headers[kHeaderUploadLocationUri] == null)
            {
                _logger.LogError("Did not receive upload ID from Google");
                return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.UnknownError), null);
            }

            return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(true, ApiStatus.Error.Ok), uploadRes.Value.Headers[kHeaderUploadLocationUri]);
        }


        /// <summary>
        /// Reads the whole file into memory and sends it in a single PUT. On failure, it queries
        /// the session once for the received range and hands off to ResumeUpload.
        /// </summary>
        private async Task<KeyValuePair<ApiStatus, string>> UploadVideoFile(YouTubeShareParams shareParams, string uploadUrl)
        {
            Byte[] videoBytes = null;

            try
            {
                // A file that cannot be read is logged and reported as UnknownError, and no
                // request is sent.
                videoBytes = File.ReadAllBytes(shareParams.Asset.FullName);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx(String.Format("Failed to read file: {0}", shareParams.Asset.FullName), ex);
                return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.UnknownError), null);
            }

            // ContentLength is set explicitly because the body is a byte array of the same length
            // as the file.
            var requestArgs = new RestApiRequestConfig
            {
                ContentLength = shareParams.Asset.Length,
                CustomHeaders = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>(kHeaderGoogleContentLength, shareParams.Asset.Length.ToString()),
                    new KeyValuePair<string, string>(kHeaderGoogleContentType, "video/*")
                }
            };

            KeyValuePair<ApiStatus, ApiResponse> res = await _apiRequest.PutAsync(uploadUrl, videoBytes, requestArgs);
            if (!res.Key.Success)
            {
                _logger.LogError("YouTube upload failed...", res.Key.ErrorCode);

                // After a failed PUT, the server is asked how much it received, and the upload
                // resumes once, after the Retry-After wait. There is no loop.
                KeyValuePair<ApiStatus, ResumeUploadParams> resumeRes = await CheckResumeUpload(shareParams, uploadUrl);
                if (!resumeRes.Key.Success)
                {
                    _logger.LogError("...and cannot be resumed.");
                    return new KeyValuePair<ApiStatus, string>(res.Key, null);
                }
                _logger.LogInfo(String.Format("...but can be resumed! Resuming in {0} seconds from {1}th byte",resumeRes.Value.SecondsToWait,resumeRes.Value.BytesTransferred));
                // Retry-After is given in seconds and converted here to milliseconds. A missing
                // header gives 0, so the resume starts without waiting.
                await Task.Delay(resumeRes.Value.SecondsToWait * 1000);

                return await ResumeUpload(shareParams, uploadUrl, resumeRes.Value);
            }

            // The body is the JSON of the video resource, which PostVideo parses for the id.
            return new KeyValuePair<ApiStatus, string>(res.Key, res.Value.Body);
        }

        /// <summary>
        /// Sends only the bytes that the server has not acknowledged. A failure at any point is
        /// reported as ResumeIncomplete.
        /// </summary>
        private async Task<KeyValuePair<ApiStatus, string>> ResumeUpload(YouTubeShareParams shareParams, string uploadUrl, ResumeUploadParams resumeParams)
        {
            _logger.LogInfo("Resuming upload of {0}...", shareParams.Asset.FullName);

            // The Range end is the index of the last byte received, so sending starts one byte
            // later. With -1, meaning no Range header, the upload starts at byte 0.
            long firstByte = resumeParams.BytesTransferred + 1; // next byte after bytes transfered
            // Example: for a 100-byte file and Range "bytes=0-42", firstByte is 43 and
            // remainingBytes is 57.
            long remainingBytes = shareParams.Asset.Length - firstByte;
            Byte[] remainingVideoBytes = new byte[remainingBytes];

            try
            {
                using (BinaryReader reader = new BinaryReader(new FileStream(shareParams.Asset.FullName, FileMode.Open)))
                {
                    // Seeks to the first unsent byte and reads the rest into the buffer, which was
                    // sized exactly to the remaining bytes.
                    reader.BaseStream.Seek(firstByte, SeekOrigin.Begin);
                    reader.Read(remainingVideoBytes, 0, (int)remainingBytes);
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to read rest of file", ex);
                return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.ResumeIncomplete), null);
            }

            // Continuing the example, Content-Range is "bytes 43-99/100", so the server knows
            // where this chunk belongs in the full file.
            var requestArgs = new RestApiRequestConfig
            {
                ContentLength = remainingBytes,
                CustomHeaders = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>(kHeaderUploadContentRange,String.Format("bytes {0}-{1}/{2}", firstByte, shareParams.Asset.Length - 1, shareParams.Asset.Length )),
                    new KeyValuePair<string, string>(kHeaderGoogleContentType, "video/*")

                }
            };
            var res = await _apiRequest.PutAsync(uploadUrl, remainingVideoBytes, requestArgs);

            if (!res.Key.Success)
            {
                // The specific error from the server is replaced by ResumeIncomplete.
                return new KeyValuePair<ApiStatus, string>(ApiStatus.Create(false, ApiStatus.Error.ResumeIncomplete), null);
            }

            return new KeyValuePair<ApiStatus, string>(res.Key, res.Value.Body);
        }
  
        /// <summary>
        /// Queries the upload session and turns its Range and Retry-After headers into
        /// ResumeUploadParams.
        /// </summary>
        private async Task<KeyValuePair<ApiStatus, ResumeUploadParams>> CheckResumeUpload(YouTubeShareParams shareParams, string uploadUrl)
        {
            KeyValuePair<ApiStatus, ApiResponse> statusRes = await GetUploadStatus(shareParams, uploadUrl);
            if (!statusRes.Key.Success)
            {
                // GetUploadStatus returns a null response on failure, so a failed status check
                // ends here.
                if (statusRes.Value == null || statusRes.Value.Headers == null)
                {
                    _logger.LogError("Bad response from upload status");
                    return new KeyValuePair<ApiStatus, ResumeUploadParams>(statusRes.Key, null);
                }
            }

            WebHeaderCollection headers = statusRes.Value.Headers;

            #region parse range

            long bytesTransferred = -1;
            // With no Range header, bytesTransferred stays at -1, and the resume then starts at
            // byte 0.
            if (!string.IsNullOrEmpty(headers[kHeaderUploadRange]))
            {
                string uploadRange = headers[kHeaderUploadRange];
                try
                {
                    // Takes the text after the first '-' as the last received byte. For example,
                    // "bytes=0-42" gives 42. A value that does not fit an int fails to parse and
                    // is reported as UnknownError.
                    bytesTransferred = int.Parse(uploadRange.Split(new char[] { '-' }, 2)[1]);
                }
                catch (Exception ex)
                {
                    _logger.LogErrorEx("Failed to parse range header", ex);
                    return new KeyValuePair<ApiStatus, ResumeUploadParams>(ApiStatus.Create(false, ApiStatus.Error.UnknownError), null);
                }
            }

            #endregion

            #region parse retry-after

            int retryAfter = 0;
            if (!string.IsNullOrEmpty(headers[kHeaderUploadRetryAfter]))
            {
                try
                {
                    // Retry-After is parsed only as whole seconds. Any other form is treated as a
                    // failure.
                    retryAfter = int.Parse(headers[kHeaderUploadRetryAfter]);
                }
                catch (Exception ex)
                {
                    _logger.LogErrorEx("Failed to parse retry-after header", ex);
                    return new KeyValuePair<ApiStatus, ResumeUploadParams>(ApiStatus.Create(false, ApiStatus.Error.UnknownError), null);
                }
            }

            #endregion

            ResumeUploadParams resumeParams = new ResumeUploadParams(bytesTransferred, retryAfter);
            return new KeyValuePair<ApiStatus, ResumeUploadParams>(ApiStatus.Create(true, ApiStatus.Error.Ok), resumeParams);
        }

        private async Task<KeyValuePair<ApiStatus, ApiResponse>> GetUploadStatus(YouTubeShareParams shareParams, string uploadUrl)
        {
            var requestArgs = new RestApiRequestConfig
            {
                ContentLength = 0,
                CustomHeaders = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>(kHeaderUploadContentRange,String.Format("bytes */{0}", shareParams.Asset.Length ))
                }
            };

            KeyValuePair<ApiStatus, ApiResponse> res = await _apiRequest.PutAsync(uploadUrl, null, requestArgs);
            if (!res.Key.Success)
            {
                _logger.LogError("Failed to check YouTube upload status");
                return new KeyValuePair<ApiStatus, ApiResponse>(res.Key, null);
            }

            return new KeyValuePair<ApiStatus, ApiResponse>(res.Key, res.Value);
        }

        /// <summary>
        /// Builds the metadata that is POSTed to start the upload: the snippet from the share
        /// title, description and tags, and the status from its privacy setting.
        /// </summary>
        private Video CreateVideoResource(YouTubeShareParams shareParams)
        {
            var video = new Video();

            // The category id is fixed and does not depend on the share parameters.
            video.Snippet = new Video.VideoSnippet
            {
                CategoryId = "20",
                Title = shareParams.Title,
                Description = shareParams.Description,
                Tags = shareParams.Tags == null ? null : shareParams.Tags.ToList()
            };

            // Videos are always created embeddable with the youtube license. The privacy status is
            // the Privacy enum member's name in lower case.
            video.Status = new Video.VideoStatus
            {
                Embeddable = true,
                License = "youtube",
                PrivacyStatus = shareParams.Privacy.ToString().ToLower()
            };

            return video;
        }



        /// <summary>
        /// Looks for quotaExceeded in the failure body. A missing response or body throws, the
        /// exception is caught, and the method returns false.
        /// </summary>
        private bool IsQuotaLimitReached(KeyValuePair<ApiStatus, ApiResponse> res)
        {
            try
            {
                if (res.Value.Body.Contains("quotaExceeded"))
                {
                    _logger.LogError("YouTube quota limit reached.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("response body missing",ex);
                return false;
            }
            return false;
        }
        #endregion

    }
}
