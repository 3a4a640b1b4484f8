/*
 * Connects the app to YouTube through Google OAuth and uploads video files as shares. Login runs a
 * SocialShareLogin on the action queue and hands its token to YouTubeApi, which calls back through
 * the IYouTubeApiDelegate members that update Model.ConnectionStatus and retry pending shares.
 * Share validates the parameters, the current user and the first channel. It then builds a
 * YouTubeShareHandlerVideo and either queues it or awaits it with progress events. PerformShare
 * runs each handler and raises the upload-started, cancelled, failed or succeeded events along
 * with analytics. Disconnecting clears the stored token, revokes it remotely and empties the API
 * token.
 */
namespace Ixnevia.Social.YouTube
{
    using System.Collections.Generic;
    using IxneVia.BL.Interfaces;
    using IxneVia.BL.Interfaces.EventArgs.Social;
    using IxneVia.BL.Interfaces.Services;
    using IxneVia.BL.Interfaces.Services.Settings;
    using IxneVia.Client.BL.YouTubeAdapters.Api;
    using IxneVia.Client.CommonUtils.Logging;
    using Ixnevia.Social.Common;
    using Ixnevia.Social.Common.Login;
    using Ixnevia.Social.Common.Share;
    using Ixnevia.Social.YouTube.Api;
    using Ixnevia.Social.YouTube.ShareHandlers;
    using System;
using IxneVia.BL.Interfaces.Synchronization;
    using System.Linq;
    using System.Threading.Tasks;
    using IxneVia.BL.Interfaces.AccountServices;
    using IxneVia.Client.CommonUtils.IxneviaAPI;
    using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
    using IxneVia.Client.CommonUtils.SharedFramework;
    using Ixnevia.Video;
    using IxneVia.BL.Interfaces.Enums.Social;
    using IxneVia.BL.Interfaces.Enums;
    using IxneVia.Client.CommonUtils.Utils;
    using System.Threading;
    using Ixnevia.Notifications;

    public class YouTubeService : ShareServiceBase, IYouTubeApiDelegate
    {
        private const string kGoogleOAuthBaseUrl = "https://accounts.google.com/o/oauth2";
        /// <summary>
        /// RevokeToken formats this with the token in the {0} query placeholder and sends it
        /// through YouTubeApi.
        /// </summary>
        private const string kYouTubeTokenRevokeUrl = kGoogleOAuthBaseUrl + "/revoke?token={0}";

        private static readonly ILogger _logger = LogHelper.GetLogger();
        /// <summary>
        /// Holds the current token and is built with this service as its delegate, so it can call
        /// back into the IYouTubeApiDelegate members below.
        /// </summary>
        private readonly YouTubeApi _youTubeApi;
        /// <summary>
        /// Holds the latest login attempt. Each PerformUserLogin replaces it, and ClearSocialLogin
        /// detaches and disposes it after a failed attempt.
        /// </summary>
        private SocialShareLogin _login;
        private readonly IVideoService _videoService;


        public YouTubeService(ISocialSettingsService settingsService, IIxneviaServerService serverService, ISynchronizationContext syncContext, IVideoService videoService, ISocialNotificationPoster notificationPoster) : base(settingsService, serverService, notificationPoster)
        {
            _youTubeApi = new YouTubeApi(this, serverService);
            _videoService = videoService;
            Flags = eAccountServiceFlags.SupportsShareOnFinish | eAccountServiceFlags.SupportsIxneviaReplays;
            m_Actions = new ActionQueue(syncContext, nameof(YouTubeService), false);
            // Exceptions escaping queued actions are only logged, and at info level.
            m_Actions.ThreadDispatcherUnhandledException += (sender, args) => _logger.LogInfo("Unhandled exception occurred", args.Exception);
            Model = new YouTubeModel();
        }

        #region IMediaShareProvider
        /// <summary>
        /// The `is` test accepts YouTubeShareParams and its subclasses, and Share relies on the
        /// same cast.
        /// </summary>
        public override bool SupportsShareParamType<T>(T shareType) => shareType is YouTubeShareParams;
        #endregion

        #region ISocialService
        public override eSocialNetwork SocialNetwork => eSocialNetwork.YouTube;
        #endregion

        #region IYouTubeApiDelegate
        public IYouTubeApi API => _youTubeApi;
        /// <summary>
        /// Runs after the API accepts a token. userInfo is not read, and the current API token is
        /// what gets stored. The status becomes Connected and the logged-in state is raised before
        /// pending share retries start.
        /// </summary>
        public void OnLoggedIn(YouTubeUser userInfo)
        {
            successfullConnection(null, null, _youTubeApi.CurrentToken);
            Model.ConnectionStatus = eCSConnectionStatus.Connected;
            TriggerLoggedInState(true);
            PerformShareRetries();
        }
        /// <summary>
        /// A logout reported by the API also revokes the token, through doDisconnect.
        /// </summary>
        public void OnLoggedOut() => doDisconnect();
        public void OnLoggingIn() => Model.ConnectionStatus = eCSConnectionStatus.Connecting;
        /// <summary>
        /// The token produced by the login flow goes straight to the API.
        /// </summary>
        public void OnSocialLogin(object sender, string token)
        {
            _youTubeApi?.SetToken(token);
        }
        #endregion

        #region Abstract inheritance implementation
        /// <summary>
        /// Returns true when the disconnect left the model not connected.
        /// </summary>
        public override bool Logout()
        {
            doDisconnect();
            return !Model.IsConnected;
        }

        /// <summary>
        /// Acts only when the model is not yet connected and the credentials yield a non-empty
        /// token. Otherwise it returns without touching the API.
        /// </summary>
        protected override void doConnect(Dictionary<string, string> i_Credentials)
        {
            string token = TokenFromCredentials(i_Credentials);  
            if (Model.IsConnected)
                return;

            if (string.IsNullOrEmpty(token))
                return;

            _youTubeApi.SetToken(token);
        }

        protected override void doDisconnect()
        {
            // The current token is read and passed to RevokeToken before SetToken empties it. That
            // way the revoke request still carries the old token even though it completes later.
            ClearTokenLocally();
            if (!string.IsNullOrEmpty(_youTubeApi?.CurrentToken))
            {
                RevokeToken(_youTubeApi?.CurrentToken);
            }
            _youTubeApi?.SetToken(string.Empty);
            TriggerLoggedInState(false);
            Model.ConnectionStatus = eCSConnectionStatus.NotConnected;
        }

        /// <summary>
        /// Queues the interactive login and returns at once. The result therefore reflects the
        /// connection state at call time, not the outcome of this login. Success arrives later
        /// through OnSocialLogin.
        /// </summary>
        public override bool PerformUserLogin()
        {
            try
            {
                var login = new SocialShareLogin(SocialNetwork);
                login.OnLoggedIn += OnSocialLogin;
                _login = login;

                m_Actions.RegisterSyncAction(() =>
                {
                    _login.Perform().ContinueWith(task =>
                    {
                        // Only an unsuccessful result clears the login.
                        if(!task.Result.Success)
                            ClearSocialLogin();
                    });
                });
            }
            catch (Exception ex)
            {
                _logger.HandleCatch(ex, "unable to perform user signIn");
            }
            return Model.IsConnected;
        }

        /// <summary>
        /// Unsubscribes before disposing so the disposed login no longer forwards tokens. _login
        /// still references the disposed object afterwards.
        /// </summary>
        private void ClearSocialLogin()
        {
            if (_login == null)
                return;
            _login.OnLoggedIn -= OnSocialLogin;
            _login.Dispose();
        }

        /// <summary>
        /// On a network error, another attempt with the same token is scheduled 2000 ms later, and
        /// this repeats for as long as the failures are network errors. Any other failure returns
        /// without logging.
        /// </summary>
        private async void RevokeToken(string token)
        {
            _logger.LogInfo($"Revoking YouTube token...");
            var response = await _youTubeApi.PerformApiRequest(string.Format(kYouTubeTokenRevokeUrl, token));
            if (!response.Key.Success)
            {
                //retry after 2s if network error
                if (response.Key.ErrorCode == ApiStatus.Error.NetworkError)
                {
                    await Task.Delay(2000).ContinueWith(t => RevokeToken(token));
                }
                return;
            }         
            _logger.LogInfo($"Token revoked successfully.");
        }
        #endregion

        #region Convenience methods
        /// <summary>
        /// Handles the retry of one pending share, and handlers of another type are logged and
        /// dropped. Once the retry limit is reached, a trimmed asset is deleted and the share is
        /// abandoned. Otherwise the share runs again without being awaited, so its outcome shows
        /// only through the share events.
        /// </summary>
        protected override void PerformSingleShareRetry(ShareHandlerBase shareHandler)
        {
            var ytShareHandler = shareHandler as YouTubeShareHandlerVideo;
            if (ytShareHandler == null)
            {
                _logger.LogError("Failed to cast to YouTubeShareHandlerVideo");
                return;
            }
            if (ytShareHandler.ReachedMaxRetries)
            {
                _logger.LogError($"Reached max retries with trying to share {ytShareHandler.ShareParams.Asset.FullName}");
                DeleteTrimmedVideo(ytShareHandler);
                return;
            }
            PerformShare(ytShareHandler);
        }

        /// <summary>
        /// Deletes the asset only when the handler reports Trimmed, so untrimmed files are left in
        /// place. Delete errors are logged and swallowed.
        /// </summary>
        private void DeleteTrimmedVideo(YouTubeShareHandlerVideo shareHandler)
        {
            if (!shareHandler.Trimmed)
                return;
            try
            {
                shareHandler.ShareParams.Asset.Delete();
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("", ex);
            }
        }

        /// <summary>
        /// Checks run in order and return at the first failure: disabled service, parameters,
        /// current user, channels, then file type. Cancellation is checked after the user lookup
        /// and again before a waited upload.
        /// </summary>
        public override async Task<ShareResult> Share<T>(T shareParams, System.Threading.CancellationToken token)
        {
            if (_isDisabled)
                return new ShareResult(YouTubeApiStatus.Create(false, ApiStatus.Error.ServiceDisabled), null);

            _logger.LogInfo("YouTube share request for file: {0}", shareParams.Asset.FullName);

            var youtubeParams = shareParams as YouTubeShareParams;
            if (!ValidateParams(youtubeParams))
                return new ShareResult(YouTubeApiStatus.Create(false, ApiStatus.Error.InvalidShareParams), null);

            //validate user is perhaps logged-out
            var response = await _youTubeApi.GetUserInfoAsync();
            if (!response.Key.Success)
            {
                _logger.LogInfo("User logged out of YouTube when trying to share " + shareParams.Asset.Name);
                // A specific error code is passed through as is. UnknownError is reported as
                // Disconnected, treating the failed lookup as a logged-out user.
                if (response.Key.ErrorCode != ApiStatus.Error.UnknownError)
                    return new ShareResult(YouTubeApiStatus.Create(false, response.Key.ErrorCode), null);

                return new ShareResult(YouTubeApiStatus.Create(false, ApiStatus.Error.Disconnected), null);
            }
            token.ThrowIfCancellationRequested();

            //validate user has any channels
            var channelResponse = await _youTubeApi.GetUserChannelsAsync();
            if (!channelResponse.Key.Success)
            {
                _logger.LogError("Failed checking user's YouTube channels");
                return new ShareResult(YouTubeApiStatus.Create(false, channelResponse.Key.ErrorCode), null);
            }
            // The channel call succeeded but no channel qualifies, so the YouTube-specific
            // NoChannels code is returned.
            if (!ValidateUserChannel(channelResponse.Value))
            {
                _logger.LogInfo("User does not have any eligible YouTube channels");
                return new ShareResult(YouTubeApiStatus.Create(false, YouTubeApiStatus.YouTubeErrorCodes.NoChannels), null);
            }
            if (!FileUtils.IsVideo(shareParams.Asset))
            {
                return new ShareResult(YouTubeApiStatus.Create(false, ApiStatus.Error.UnsupportedFile), null);
            }

            //prepare share handler
            var share = new YouTubeShareHandlerVideo(_youTubeApi, youtubeParams, _videoService);

            // This is a service-wide setting, and each Share call overwrites it.
            UseIxneviaNotifications = youtubeParams.UseIxneviaNotifications;
            //add share task to the queue
            if (!youtubeParams.WaitForFinish)
            {
                m_Actions.RegisterAsyncAction(async () => await PerformShare(share));
                return new ShareResult(YouTubeApiStatus.Create(true, ApiStatus.Error.Ok), null);
            }

            token.ThrowIfCancellationRequested();
            //wait for share to finish
            Action<ShareState, int> onProgress = (s, p) => TriggerShareProgress(share, s, p);
            share.OnProgress += onProgress;
            try
            {
                return await PerformShare(share, token);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                share.OnProgress -= onProgress;
            }
        }

        /// <summary>
        /// Turns one handler's outcome into events and a ShareResult. On cancellation it raises the
        /// cancelled event and rethrows before CleanUpAssets. For example, if Perform returns true
        /// but the token was cancelled meanwhile, the result is CancelledOperation and no success
        /// event is raised.
        /// </summary>
        private async Task<ShareResult> PerformShare(YouTubeShareHandlerVideo shareHandler, System.Threading.CancellationToken? token = null)
        {
            TriggerShareUploadStarted(shareHandler.MediaType);

            var succeeded = false;
            try
            {
                succeeded = await shareHandler.Perform(token);
            }
            catch (OperationCanceledException ex)
            {
                TriggerShareCancelled(new ShareFailedEventArgs(this, shareHandler.MediaType, shareHandler));
                throw ex;
            }
            catch { }
            shareHandler.CleanUpAssets();

            if (!succeeded)
            {
                TriggerShareFailed(shareHandler);
                return new ShareResult(YouTubeApiStatus.Create(false, ApiStatus.Error.UnknownError), null);
            }

            // token is null for queued and retried shares, so this check applies only to waited
            // shares.
            if (token != null && token.Value.IsCancellationRequested)
            {
                return new ShareResult(YouTubeApiStatus.Create(false, ApiStatus.Error.CancelledOperation), null);
            }

            _logger.LogInfo("Successfully performed YouTube share - {0}", shareHandler.ShareParams.Asset.FullName);
            TriggerShareSucceeded(shareHandler);

            // The link is null when the handler has no success URI.
            return new ShareResult(YouTubeApiStatus.Create(true, ApiStatus.Error.Ok), shareHandler.SuccessfulYouTubeShareUri?.AbsoluteUri);
        }

        private void TriggerShareUploadStarted(ShareMediaType mediaType)
        {
            var args = new ShareUploadEventArgs(this, mediaType);
            TriggerShareUploadStarted(args);
        }

        private void TriggerShareFailed(YouTubeShareHandlerVideo shareHandler)
        {
            var args = new ShareFailedEventArgs(this, shareHandler.MediaType, shareHandler);
            TriggerShareFailed(args);
            // The analytics counter carries the handler's last error and sub-error as tags.
            SendAnalyticsCounter(eIxneviaAnalytics.YouTubeFailed, shareHandler.ShareParams.GameClassId, new Dictionary<string, string>() { { "error", shareHandler.LastError.ToString() }, { "sub_error", shareHandler.LastSubError } });
        }

        private void TriggerShareSucceeded(YouTubeShareHandlerVideo shareHandler)
        {
            var context = new SocialShareSuccessContext<YouTubeShareParams>(new SocialShareSuccessContextBase.CommonParams
            {
                GameClassId = shareHandler.ShareParams.GameClassId,
                Uri = shareHandler.SuccessfulYouTubeShareUri
            },  shareHandler.ShareParams);

            var args = new ShareSucceededEventArgs(this, shareHandler.MediaType, context);
            TriggerShareSucceeded(args);

            SendAnalyticsCounter(eIxneviaAnalytics.YouTubeSuccess, shareHandler.ShareParams.GameClassId);
        }

        /// <summary>
        /// Rejects null params, a missing or non-existent asset, an empty title, and a trim that
        /// starts after it ends. Equal times pass: start 5 and end 5 is accepted, while start 6 and
        /// end 5 is rejected.
        /// </summary>
        private bool ValidateParams(YouTubeShareParams shareParams)
        {
            if (shareParams == null)
            {
                _logger.LogError($"Empty params");
                return false;
            }
            if (shareParams.Asset == null || !shareParams.Asset.Exists)
            {
                _logger.LogError($"File doesn't exist");
                return false;
            }
            if (string.IsNullOrEmpty(shareParams.Title))
            {
                _logger.LogError($"Title is missing or empty");
                return false;
            }
            if(shareParams.Trimming != null && shareParams.Trimming.startTime > shareParams.Trimming.endTime)
            {
                _logger.LogError($"Trim start time after end time");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only the first channel is examined. It must be non-null and have a Status with Linked
        /// set, and any later channels are ignored.
        /// </summary>
        private bool ValidateUserChannel(List<YouTubeChannel> channels)
        {
            if (channels == null || channels.Count == 0)
                return false;
            var channel = channels.First();
            if (channel == null)
                return false;
            if (channel.Status == null || !channel.Status.Linked)
                return false;
            return true;
        }
        #endregion
    }
}
