/*
 * Talks to the Google userinfo and YouTube Data endpoints through one shared RestApiRequest.
 * SetToken stores a bearer token and starts a background login that reports to the
 * IYouTubeApiDelegate, and Disconnect undoes it once. Video sharing runs from PostVideo to
 * InitiateVideoUploadRequest, which opens a resumable session and returns its Location URI, and
 * then to PerformVideoUpload, which sends the file in one PUT or in 4 MiB chunks. When a PUT
 * fails, CheckResumeUpload asks the session how many bytes arrived and how long to wait, and the
 * upload restarts from that offset. Failures come back as a KeyValuePair of a status and a null
 * value, while cancellation surfaces as an exception from the token checks and delays.
 */
using Newtonsoft.Json.Linq;
using Ixnevia.Social.Common;
using Ixnevia.Video.Types;
using IxneVia.BL.Interfaces.Enums.Social;
using IxneVia.BL.Interfaces.Services;
using IxneVia.Client.BL.YouTubeAdapters.Api;
using IxneVia.Client.CommonUtils.Helper;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Ixnevia.Social.YouTube.Api
{
    /// <summary>
    /// Passes itself as the delegate of its RestApiRequest, so the request object can call back
    /// into this instance.
    /// </summary>
    public class YouTubeApi : IYouTubeApi, IRestApiRequestDelegate
    {
        private const string kYouTubeVideoUrl = "https://youtube.com/watch?v={0}";
        private const string kYouTubeChannelsUrl = "https://www.googleapis.com/youtube/v3/channels?part={0}&mine=true";
        private const string kGoogleUserProfileUrl = "https://www.googleapis.com/oauth2/v1/userinfo?alt=json";

        private const string kYouTubeUploadVideoUrl = "https://www.googleapis.com/upload/youtube/v3/videos?uploadType=resumable&part={0}";
        private const string kUploadPartsInit = "snippet,status";

        private const string kHeaderGoogleContentLength = "X-Upload-Content-Length";
        private const string kHeaderGoogleContentType = "X-Upload-Content-Type";

        private const string kHeaderUploadLocationUri = "Location";
        private const string kHeaderUploadRange = "Range";
        private const string kHeaderUploadRetryAfter = "Retry-After";
        private const string kHeaderUploadContentRange = "Content-Range";

        /// <summary>
        /// 4194304 is 16 × 262144, so every full chunk keeps that rule and only the final chunk can
        /// be shorter.
        /// </summary>
        private const uint kMaxBytesPerChunk = 4194304; // 4 MB, resumable uploads must be in chunks sized in multiples of 256KiB (256 x 1024)
        /// <summary>
        /// A file of exactly 104857600 bytes still goes as a single request, since
        /// PerformVideoUpload compares with &lt;=.
        /// </summary>
        private const uint kChunkedUploadThresholdBytes = 104857600; // 100 MB. Only files larger use will chunk upload and below will be single

        private static readonly ILogger _logger = LogHelper.GetLogger(false);

        private readonly IIxneviaServerService _ixneviaService;

        /// <summary>
        /// Raw token without the Bearer prefix; Clear sets it to an empty string.
        /// </summary>
        public string CurrentToken { get; private set; }
        private IYouTubeApiDelegate _delegate;
        private RestApiRequest _apiRequest;

        /// <summary>
        /// Starts true, so Disconnect before any login does nothing; it is set false once a login
        /// starts and keeps OnLoggedOut from firing twice.
        /// </summary>
        private bool _disconnected = true;

        public YouTubeApi(IYouTubeApiDelegate apiDelegate, IIxneviaServerService ixneviaService)
        {
            _delegate = apiDelegate;
            _ixneviaService = ixneviaService;

            // One request object, built with default config, serves every call; per-call settings
            // are passed as separate configs.
            _apiRequest = new RestApiRequest(this, new RestApiRequestConfig());
        }

        /// <summary>
        /// Always clears the previous session first without calling OnLoggedOut, so a null or empty
        /// token leaves the API signed out silently. A non-empty token starts the login without
        /// waiting for it.
        /// </summary>
        public void SetToken(string token)
        {
            Clear();
            if (string.IsNullOrEmpty(token))
            {
                return;
            }
            CurrentToken = token;
            StartLoginAsync();
        }

        public string GetToken()
        {
            // Builds the authorization value from the stored token, e.g. token abc gives "Bearer
            // abc".
            return string.Format("Bearer {0}", CurrentToken);
        }

        private void Clear()
        {
            CurrentToken = string.Empty;
            _disconnected = true;
        }

        /// <summary>
        /// async void, so SetToken cannot await it; results reach callers only through the delegate
        /// callbacks OnLoggingIn, OnLoggedIn and OnLoggedOut.
        /// </summary>
        private async void StartLoginAsync()
        {
            _delegate.OnLoggingIn();
            // Set before the request so that Disconnect after a failed lookup passes its guard and
            // reports OnLoggedOut.
            _disconnected = false;

            KeyValuePair<YouTubeApiStatus, YouTubeUser> loginResult = await GetUserInfoAsync();
            if (!loginResult.Key.Success)
            {
                Disconnect();
                return;
            }
            var user = loginResult.Value;

            _delegate.OnLoggedIn(user);
        }

        public void Disconnect()
        {
            if (_disconnected)
                return;

            Clear();
            _delegate.OnLoggedOut();
        }

        /// <summary>
        /// Plain GET through the shared request object, returning its raw status and response
        /// without mapping them to a YouTube status.
        /// </summary>
        internal async Task<KeyValuePair<ApiStatus, ApiResponse>> PerformApiRequest(string url)
        {
            return await _apiRequest.GetAsync(url);
        }

        /// <summary>
        /// Three outcomes: the request's own error code when the GET fails, UnknownError when the
        /// body does not deserialize to a YouTubeUser, and otherwise Ok with the user.
        /// </summary>
        public async Task<KeyValuePair<YouTubeApiStatus, YouTubeUser>> GetUserInfoAsync()
        {
            KeyValuePair<ApiStatus, ApiResponse> response = await _apiRequest.GetAsync(kGoogleUserProfileUrl);
            if (!response.Key.Success)
            {
                return new KeyValuePair<YouTubeApiStatus, YouTubeUser>(YouTubeApiStatus.Create(false, response.Key.ErrorCode), null);
            }

            var user = JsonUtils.Deserialize<YouTubeUser>(response.Value.Body);
            if (user == null)
            {
                return new KeyValuePair<YouTubeApiStatus, YouTubeUser>(YouTubeApiStatus.Create(false, ApiStatus.Error.UnknownError), null);
            }
            return new KeyValuePair<YouTubeApiStatus, YouTubeUser>(YouTubeApiStatus.Create(true, ApiStatus.Error.Ok), user);
        }

        public async Task<KeyValuePair<YouTubeApiStatus, List<YouTubeChannel>>> GetUserChannelsAsync()
        {
            // Reuses kUploadPartsInit as the part parameter, so the query asks for snippet and
            // status of the caller's own channels (mine=true).
            KeyValuePair<ApiStatus, ApiResponse> response = await _apiRequest.GetAsync(string.Format(kYouTubeChannelsUrl, kUploadPartsInit));
            if (!response.Key.Success)
            {
                _logger.LogError("Failed to get user channels");
                // A quota error is reported here as ApiStatus QuotaReached, while
                // InitiateVideoUploadRequest reports the same case through
                // YouTubeErrorCodes.QuotaLimitReached.
                if (IsQuotaLimitReached(response)) 
                {
                    return new KeyValuePair<YouTubeApiStatus, List<YouTubeChannel>>(YouTubeApiStatus.Create(false,Ixnevia.Social.Common.ApiStatus.Error.QuotaReached), null);
                }
                return new KeyValuePair<YouTubeApiStatus, List<YouTubeChannel>>(YouTubeApiStatus.Create(false, response.Key.ErrorCode), null);
            }

            JObject data = JsonUtils.Deserialize<JObject>(response.Value.Body);
            // A body without an items key, including one that does not deserialize at all, is
            // reported as NoChannelsFound.
            if ((data == null) || (!data.ContainsKey("items")))
            {
                _logger.LogError("Failed to deserialize user channels");
                return new KeyValuePair<YouTubeApiStatus, List<YouTubeChannel>>(YouTubeApiStatus.Create(false, Ixnevia.Social.Common.ApiStatus.Error.NoChannelsFound), null);
            }

            List<YouTubeChannel> channels = null;
            // A parse error in the items array is only logged; the method still returns Success
            // true, with a null channel list.
            try
            {
                channels = JsonUtils.Deserialize<List<YouTubeChannel>>(data["items"].ToString());
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to deserialize YouTube channels", e);
            }
            return new KeyValuePair<YouTubeApiStatus, List<YouTubeChannel>>(YouTubeApiStatus.Create(true, Ixnevia.Social.Common.ApiStatus.Error.Ok), channels);
        }

        /// <summary>
        /// Progress goes out as Processing 0 at the start and as Completed 100 only after a video
        /// id is read, and Uploading percentages come from the chunked path alone. Returns the
        /// watch URL on success.
        /// </summary>
        public async Task<KeyValuePair<YouTubeApiStatus, string>> PostVideo(YouTubeShareParams shareParams, Action<ShareState, int> onProgress, CancellationToken? token = null)
        {
            onProgress?.Invoke(ShareState.Processing, 0);

            // Initiate upload request
            KeyValuePair<YouTubeApiStatus, string> uploadLocation = await InitiateVideoUploadRequest(shareParams);
            if (!uploadLocation.Key.Success)
            {
                _logger.LogError("Failed to initiate YouTube upload", uploadLocation.Key.ErrorCode);
                return new KeyValuePair<YouTubeApiStatus, string>(uploadLocation.Key, null);
            }
            // Checked between the session request and the upload, so a cancellation during the
            // first step stops before any file bytes are read; it throws
            // OperationCanceledException instead of returning a status.
            token?.ThrowIfCancellationRequested();

            // Perform upload
            KeyValuePair<YouTubeApiStatus, string> uploadResult = await PerformVideoUpload(shareParams, uploadLocation.Value, onProgress, token);
            if (!uploadResult.Key.Success)
            {
                _logger.LogError(string.Format("Video upload has failed for:\n{0}", JsonUtils.Serialize(shareParams)));
                return new KeyValuePair<YouTubeApiStatus, string>(uploadResult.Key, null);
            }

            // Get video URL
            var defaultStatus = new KeyValuePair<YouTubeApiStatus, string>(YouTubeApiStatus.Create(false, ApiStatus.Error.UnknownError), null);
            JObject jResult = JsonUtils.Deserialize<JObject>(uploadResult.Value);
            if (jResult == null)
            {
                _logger.LogError("Failed to deserialize upload result");
                return defaultStatus;
            }

            string videoId = jResult["id"]?.ToString();
            if (string.IsNullOrEmpty(videoId))
            {
                _logger.LogError("Upload result did not contain video ID");
                return defaultStatus;
            }

            onProgress?.Invoke(ShareState.Completed, 100);
            string videoUrl = string.Format(kYouTubeVideoUrl, videoId);
            // Passes on the upload's own status, which is Success true with Ok.
            return new KeyValuePair<YouTubeApiStatus, string>(uploadResult.Key, videoUrl);
        }

        /// <summary>
        /// Opens a resumable upload session: POSTs the video metadata as JSON and announces the
        /// file size and a video content type in the X-Upload headers, with no file bytes sent. The
        /// session URI comes back in the Location header and is the target of every later PUT.
        /// </summary>
        private async Task<KeyValuePair<YouTubeApiStatus, string>> InitiateVideoUploadRequest(YouTubeShareParams shareParams)
        {
            // Prepare for upload
            string url = string.Format(kYouTubeUploadVideoUrl, HttpUtility.UrlEncode(kUploadPartsInit));
            string body = JsonUtils.Serialize(CreateVideoResource(shareParams));
            RestApiRequestConfig config = new RestApiRequestConfig()
            {
                CustomHeaders = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>(kHeaderGoogleContentLength, shareParams.Asset.Length.ToString()),
                    new KeyValuePair<string, string>(kHeaderGoogleContentType, "video/*")
                }
            };

            // Perform request
            KeyValuePair<ApiStatus, ApiResponse> response = await _apiRequest.PostAsync(url, body, config);

            // Check for response status
            if (!response.Key.Success)
            {
                // A quota failure keeps ErrorCode Ok and sets YouTubeErrorCode, so only
                // YouTubeErrorCode tells it apart from other failures.
                if (IsQuotaLimitReached(response))
                {
                    return new KeyValuePair<YouTubeApiStatus, string>(YouTubeApiStatus.Create(false,YouTubeApiStatus.YouTubeErrorCodes.QuotaLimitReached), null);
                }
                return new KeyValuePair<YouTubeApiStatus, string>(YouTubeApiStatus.Create(false, response.Key.ErrorCode), null);
            }

            // Response valid, return upload ID
            if (response.Value.Headers == null || response.Value.Headers[kHeaderUploadLocationUri] == null)
            {
                _logger.LogError("Did not receive upload ID from Google");
                return new KeyValuePair<YouTubeApiStatus, string>(YouTubeApiStatus.Create(false, ApiStatus.Error.UnknownError), null);
            }
            return new KeyValuePair<YouTubeApiStatus, string>(YouTubeApiStatus.Create(true, ApiStatus.Error.Ok), response.Value.Headers[kHeaderUploadLocationUri]);
        }

        /// <summary>
        /// Picks one upload method by file size and calls it from offset 0, then keeps calling that
        /// same method while it answers ResumeProgress, with the restart offset as text in the
        /// result's Value.
        /// </summary>
        private async Task<KeyValuePair<YouTubeApiStatus, string>> PerformVideoUpload(YouTubeShareParams shareParams, string uploadUrl, Action<ShareState, int> onProgress, CancellationToken? token = null)
        {
            long fileLength = shareParams.Asset.Length;
            Func<YouTubeShareParams, string, long, Action<ShareState, int>, CancellationToken?, Task<KeyValuePair<YouTubeApiStatus, string>>> uploadMethod;
            if (fileLength <= kChunkedUploadThresholdBytes)
            {
                _logger.LogInfo(string.Format("Uploading video [{0}] to YouTube using a single request", fileLength));
                uploadMethod = UploadVideoFileSingle;
            }
            else
            {
                _logger.LogInfo(string.Format("Uploading video [{0}] to YouTube using chunks", fileLength));
                uploadMethod = UploadVideoFileChunks;
            }

            KeyValuePair<YouTubeApiStatus, string> uploadResult = await uploadMethod(shareParams, uploadUrl, 0, onProgress, token);
            // -1 lets a first resume from byte 0 through. Example: a resume at 8388608 is taken;
            // if the next attempt fails and reports 8388608 again, or less, the loop stops and
            // returns that ResumeProgress result, whose Success is false.
            long resumedFrom = -1;
            //resume is needed; a second resume from the same byte ends the upload as failed
            while(uploadResult.Key.ErrorCode == Ixnevia.Social.Common.ApiStatus.Error.ResumeProgress)
            {
                // If the value does not parse, the offset becomes 0 and the next attempt restarts
                // from the first byte, or, after an earlier resume, the upload ends.
                long.TryParse(uploadResult.Value, out long bytesAlreadyTransferred);
                if (bytesAlreadyTransferred <= resumedFrom)
                    break;
                resumedFrom = bytesAlreadyTransferred;
                uploadResult = await uploadMethod(shareParams, uploadUrl, bytesAlreadyTransferred, onProgress, token);
            }

            // Any result other than ResumeProgress, success or failure, ends the loop and is
            // returned unchanged.
            return uploadResult;
        }

        /// <summary>
        /// Sends everything from bytesAlreadyTransferred to the end of the file in one PUT. It runs
        /// only for files of at most 100 MB, so the (int) cast of len fits. Returns the response
        /// body on success, ResumeProgress with the server's byte count when the session can be
        /// resumed, or the PUT's error otherwise.
        /// </summary>
        private async Task<KeyValuePair<YouTubeApiStatus, string>> UploadVideoFileSingle(YouTubeShareParams shareParams, string uploadUrl, long bytesAlreadyTransferred = 0, Action<ShareState, int> onProgress = null, CancellationToken? token = null)
        {
            // Buffer holds only the rest of the file, e.g. a 5000-byte file resumed at 1000 gives
            // 4000 bytes read from position 1000.
            byte[] content = new byte[shareParams.Asset.Length - bytesAlreadyTransferred];
            long len = shareParams.Asset.Length - bytesAlreadyTransferred;
            long start = bytesAlreadyTransferred;
            try
            {
                using (BinaryReader reader = new BinaryReader(new FileStream(shareParams.Asset.FullName, FileMode.Open)))
                {
                    reader.BaseStream.Seek(start, SeekOrigin.Begin);
                    _ = reader.Read(content, 0, (int)len);
                }
            }
            catch (Exception exception)
            {
                _logger.LogErrorEx("Failed to read rest of file", exception);
                // ResumeIncomplete is not ResumeProgress, so PerformVideoUpload stops here instead
                // of retrying.
                return new KeyValuePair<YouTubeApiStatus, string>(YouTubeApiStatus.Create(false, Ixnevia.Social.Common.ApiStatus.Error.ResumeIncomplete), null);
            }
            RestApiRequestConfig config = new RestApiRequestConfig()
            {
                ContentLength = len,
                CustomHeaders = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>(kHeaderGoogleContentLength, shareParams.Asset.Length.ToString()),
                    new KeyValuePair<string, string>(kHeaderGoogleContentType, "video/*")
                }
            };

            // Only a resumed attempt names its range, e.g. start 1000 of a 5000-byte file gives
            // bytes 1000-4999/5000; a first attempt sends the whole file without Content-Range.
            if (start > 0)
            {
                config.CustomHeaders.Add(new KeyValuePair<string, string>(kHeaderUploadContentRange, string.Format("bytes {0}-{1}/{2}", start, shareParams.Asset.Length - 1, shareParams.Asset.Length)));
            }

            token?.ThrowIfCancellationRequested();
            // Perform request
            KeyValuePair<ApiStatus, ApiResponse> res = await _apiRequest.PutAsync(uploadUrl, content, config);
            if (!res.Key.Success)
            {
                _logger.LogError("YouTube upload failed...", res.Key.ErrorCode);
                
                // check if upload can be resumed!
                KeyValuePair<ApiStatus, ResumeUploadParams> resumeResult = await CheckResumeUpload(shareParams, uploadUrl);
                if (!resumeResult.Key.Success)
                {
                    _logger.LogError("...and cannot be resumed.");
                    return new KeyValuePair<YouTubeApiStatus, string>(YouTubeApiStatus.Create(false, res.Key.ErrorCode), null);
                }

                _logger.LogInfo(string.Format("...but can be resumed! Resuming in {0} seconds from {1}th byte", resumeResult.Value.SecondsToWait, resumeResult.Value.BytesTransferred));
                // Waits the server's Retry-After seconds, 0 when absent, before handing the offset
                // back; a cancelled token ends the wait with an exception.
                await Task.Delay(resumeResult.Value.SecondsToWait * 1000, token ?? CancellationToken.None);
                // Success false with ResumeProgress makes PerformVideoUpload call this method
                // again from the returned byte count.
                return new KeyValuePair<YouTubeApiStatus, string>(YouTubeApiStatus.Create(false, Ixnevia.Social.Common.ApiStatus.Error.ResumeProgress), resumeResult.Value.BytesTransferred.ToString());
            }

            // Upload finished successfully
            return new KeyValuePair<YouTubeApiStatus, string>(YouTubeApiStatus.Create(true, ApiStatus.Error.Ok), res.Value.Body);
        }
        /// <summary>
        /// Sends the file from bytesAlreadyTransferred onwards in consecutive PUTs of at most 4
        /// MiB, each naming its byte range, and keeps the last response body, which carries the
        /// created video after the final chunk.
        /// </summary>
        private async Task<KeyValuePair<YouTubeApiStatus, string>> UploadVideoFileChunks(YouTubeShareParams shareParams, string uploadUrl, long bytesAlreadyTransferred = 0, Action<ShareState, int> onProgress = null, CancellationToken? token = null)
        {
            long fileLength = shareParams.Asset.Length;
            long bytesTransferred = bytesAlreadyTransferred;
            string responseBody = string.Empty;

            while (bytesTransferred < fileLength)
            {
                token?.ThrowIfCancellationRequested();
                // The last chunk takes the remainder: a 10485760-byte file goes as chunks of
                // 4194304, 4194304 and 2097152 bytes.
                long bytesToTransfer = fileLength - bytesTransferred < kMaxBytesPerChunk ? fileLength - bytesTransferred : kMaxBytesPerChunk;
                long chunkStart = bytesTransferred;
                //before starting to transfer the file update the state (for the progress bar)
                var calcPercent = (((float)bytesTransferred / fileLength));
                calcPercent *= 100;
                onProgress?.Invoke(ShareState.Uploading, ((int)System.Math.Round(calcPercent)));

                // Read relevant chunk from asset
                byte[] content = new byte[bytesToTransfer];
                try
                {
                    // The file is reopened for each chunk and read from chunkStart.
                    using (BinaryReader reader = new BinaryReader(new FileStream(shareParams.Asset.FullName, FileMode.Open)))
                    {
                        reader.BaseStream.Seek(chunkStart, SeekOrigin.Begin);
                        _ = reader.Read(content, 0, (int)bytesToTransfer);
                    }
                }
                catch (Exception exception)
                {
                    _logger.LogErrorEx("Failed to read rest of file", exception);
                    return new KeyValuePair<YouTubeApiStatus, string>(YouTubeApiStatus.Create(false, Ixnevia.Social.Common.ApiStatus.Error.ResumeIncomplete), null);
                }

                // Prepare for upload
                RestApiRequestConfig config = new RestApiRequestConfig()
                {
                    ContentLength = bytesToTransfer,
                    CustomHeaders = new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>(kHeaderUploadContentRange, string.Format("bytes {0}-{1}/{2}", chunkStart, chunkStart + bytesToTransfer - 1, fileLength))
                    }
                };

                // Set on the shared request object rather than in config; chunk PUTs carry no
                // X-Upload headers, only Content-Range, e.g. bytes 4194304-8388607/10485760 for
                // the second chunk.
                _apiRequest.SetContentType("video/*");

                // Perform chunk upload
                KeyValuePair<ApiStatus, ApiResponse> res = await _apiRequest.PutAsync(uploadUrl, content, config);

                // Check for upload status
                if (!res.Key.Success)
                {
                    _logger.LogError("YouTube upload failed...", res.Key.ErrorCode);

                    // check if upload can be resumed!
                    KeyValuePair<ApiStatus, ResumeUploadParams> resumeResult = await CheckResumeUpload(shareParams, uploadUrl);
                    if (!resumeResult.Key.Success)
                    {
                        _logger.LogError("...and cannot be resumed.");
                        return new KeyValuePair<YouTubeApiStatus, string>(YouTubeApiStatus.Create(false, res.Key.ErrorCode), null);
                    }

                    // The server's count is used only in the log line below.
                    long keepSendingBytes = resumeResult.Value.BytesTransferred;

                    _logger.LogInfo(string.Format("...but can be resumed! Resuming in {0} seconds from {1}th byte", resumeResult.Value.SecondsToWait, keepSendingBytes));
                    await Task.Delay(resumeResult.Value.SecondsToWait * 1000, token ?? CancellationToken.None);
                    // The offset handed back is this loop's own count of bytes sent before the
                    // failed chunk, e.g. 8388608 if the third chunk fails, so the retry starts
                    // again at that chunk's start.
                    return new KeyValuePair<YouTubeApiStatus, string>(YouTubeApiStatus.Create(false, Ixnevia.Social.Common.ApiStatus.Error.ResumeProgress), bytesTransferred.ToString());
               }

                bytesTransferred += bytesToTransfer;
                responseBody = res.Value.Body;
            }

             // Success holds only when the count lands exactly on the file length; a start offset
             // equal to the length skips the loop and returns Success with an empty body.
             return new KeyValuePair<YouTubeApiStatus, string>(YouTubeApiStatus.Create(bytesTransferred == fileLength, ApiStatus.Error.Ok), responseBody);
        }

        /// <summary>
        /// Asks the session how far the upload got and turns its Range and Retry-After headers into
        /// a ResumeUploadParams. A failed status query goes on only when GetUploadStatus kept its
        /// response, which it does only when a Range header is present.
        /// </summary>
        private async Task<KeyValuePair<ApiStatus, ResumeUploadParams>> CheckResumeUpload(YouTubeShareParams shareParams, string uploadUrl)
        {
            KeyValuePair<ApiStatus, ApiResponse> status = await GetUploadStatus(shareParams, uploadUrl);
            if (!status.Key.Success && (status.Value == null || status.Value.Headers == null))
            {
                _logger.LogError("Bad response from upload status");
                return new KeyValuePair<ApiStatus, ResumeUploadParams>(status.Key, null);
            }

            WebHeaderCollection headers = status.Value.Headers;

            // Find out bytes already transferred
            long bytesAlreadyTransferred = 0;
            // No Range header means the server holds no bytes yet, so the resume starts at 0.
            if (!string.IsNullOrEmpty(headers[kHeaderUploadRange]))
            {
                string range = headers[kHeaderUploadRange];
                try
                {
                    // Takes the text after the first dash plus one; "bytes=0-524287" yields 524288,
                    // the number of bytes received.
                    bytesAlreadyTransferred = long.Parse(range.Split(new char[] { '-' }, 2)[1]) + 1;
                }
                catch (Exception e)
                {
                    _logger.LogErrorEx("Failed to parse range header", e);
                    return new KeyValuePair<ApiStatus, ResumeUploadParams>(ApiStatus.Create(false, Ixnevia.Social.Common.ApiStatus.Error.UnknownError), null);
                }
            }

            int retryAfter = 0;
            // A missing Retry-After gives 0 seconds, so the caller retries at once; a value that
            // is not an integer fails the whole check.
            if (!string.IsNullOrEmpty(headers[kHeaderUploadRetryAfter]))
            {
                try
                {
                    retryAfter = int.Parse(headers[kHeaderUploadRetryAfter]);
                }
                catch (Exception e)
                {
                    _logger.LogErrorEx("Failed to parse retry-after header", e);
                    return new KeyValuePair<ApiStatus, ResumeUploadParams>(ApiStatus.Create(false, Ixnevia.Social.Common.ApiStatus.Error.UnknownError), null);
                }
            }

            var resumeUploadParams = new ResumeUploadParams(bytesAlreadyTransferred, retryAfter);
            return new KeyValuePair<ApiStatus, ResumeUploadParams>(ApiStatus.Create(true, ApiStatus.Error.Ok), resumeUploadParams);
        }

        private async Task<KeyValuePair<ApiStatus, ApiResponse>> GetUploadStatus(YouTubeShareParams shareParams, string uploadUrl)
        {
            // Prepare for upload
            RestApiRequestConfig config = new RestApiRequestConfig()
            {
                ContentLength = 0,
                CustomHeaders = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>(kHeaderUploadContentRange, string.Format("bytes */{0}", shareParams.Asset.Length)),
                }
            };

            // Perform request
            KeyValuePair<ApiStatus, ApiResponse> response = await _apiRequest.PutAsync(uploadUrl, null, config);
            if (!response.Key.Success)
            {
                _logger.LogError("Failed to check YouTube upload status");
                // On failure the response is kept only if it carries a Range header; otherwise it
                // is null, which CheckResumeUpload reads as not resumable.
                return new KeyValuePair<ApiStatus, ApiResponse>(response.Key, string.IsNullOrEmpty(response.Value?.Headers?[kHeaderUploadRange]) ? null : response.Value);
            }
            return new KeyValuePair<ApiStatus, ApiResponse>(response.Key, response.Value);
        }

        /// <summary>
        /// Builds the metadata sent when the session opens: a snippet with title, description and
        /// event names as tags, and a status that is embeddable under the standard YouTube license.
        /// </summary>
        private Video CreateVideoResource(YouTubeShareParams shareParams)
        {
            Video video = new Video();

            Video.VideoSnippet snippet = new Video.VideoSnippet();
            snippet.CategoryId = "20"; // Category 20 - Game (https://developers.google.com/youtube/v3/docs/videoCategories)
            snippet.Title = shareParams.Title;
            snippet.Description = shareParams.Description;
            snippet.Tags = shareParams.Events?.ToList();

            video.Snippet = snippet;

            Video.VideoStatus status = new Video.VideoStatus();
            status.Embeddable = true;
            status.License = "youtube";
            // The privacy enum's name in lower case is sent as the privacy status string.
            status.PrivacyStatus = shareParams.Privacy.ToString().ToLower();

            video.Status = status;

            return video;
        }

        /// <summary>
        /// Detects quota errors by searching the response body for the substring quotaExceeded; a
        /// null response value or body throws inside the try and counts as no quota error.
        /// </summary>
        private bool IsQuotaLimitReached(KeyValuePair<ApiStatus, ApiResponse> res)
        {
             try
             {
                 if (res.Value.Body.Contains("quotaExceeded"))
                 {
                     _logger.LogError("YouTube quota limit reached.");
                     // The analytics task is not awaited, and the null-conditional call skips it
                     // when no service was given.
                     _ixneviaService?.SendAnalyticsCounterAsync(eIxneviaAnalytics.YOUTUBE_QUOTA_LIMIT, 3.0, new Dictionary<string, string>());
                     return true;
                 }
             }
             catch (Exception e) 
             {
                 _logger.LogErrorEx("response body missing", e);
                 return false;
             }
             return false;
        }

    }
}
