/*
 * Connects a user account to Twitter and shares images and videos to it. Sign-in uses OAuth in an
 * auth browser window. PerformUserLogin gets a request token and opens the authenticate page. The
 * login URL callback catches the redirect, exchanges the token and verifier for an access token
 * and hands it to TwitterApi. Share validates the params, checks the account through the API and
 * picks an image or video handler by file type. It runs that handler either queued or awaited.
 * PerformShare turns the handler's outcome into events, analytics and a ShareResult. Window
 * opening and queued shares all go through the m_Actions queue.
 */
using System;
using IxneVia.BL.Interfaces.Synchronization;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Ixnevia.Social.Twitter.Api;
using Ixnevia.Social.Twitter.ShareHandlers;
using Ixnevia.Social.Common;
using Ixnevia.Social.Common.Connect;
using Ixnevia.Social.Common.Login;
using Ixnevia.Social.Common.Share;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.Enums.Social;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.EventArgs.Social;
using IxneVia.BL.Interfaces.Services;
using IxneVia.BL.Interfaces.Services.Settings;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.CommonUtils.Helper;
using Ixnevia.Notifications;
using Ixnevia.Video;

namespace Ixnevia.Social.Twitter
{
    public class TwitterService : ShareServiceBase, ITwitterApiDelegate
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();

        /// <summary>
        /// Logout ends when the hidden window lands on exactly this address; see
        /// browserLogoutWindowUrlChanged.
        /// </summary>
        private const string kTwitterHomepage = "https://twitter.com/";
        private const string kTwitterLogoutPageUrl = "https://twitter.com/logout";
        private const string kTwitterLoginApiUrl = "https://api.twitter.com/oauth/request_token";
        private const string kTwitterAuthenticationApiUrl = "https://api.twitter.com/oauth/authenticate?oauth_token={0}";
        /// <summary>
        /// Redirect target bound to the request token. The login window is closed once a navigation
        /// starts with this prefix.
        /// </summary>
        private const string kTwitterOAuthCallbackUrl = "https://www.auth-site.example/pages/social-login/twitter";
        private const string kAboutBlank = "about:blank";

        private const string kUrlParamOAuthToken = "oauth_token";
        private const string kUrlParamOAuthVerifier = "oauth_verifier";

        private const int kTwitterLoginWindowWidth = 640;
        private const int kTwitterLoginWindowHeight = 710;

        /// <summary>
        /// ValidateParams cuts longer content to this many characters.
        /// </summary>
        private const int kMaxCharactersInTweet = 280;

        readonly ISynchronizationContext _syncContext;

        private readonly IWindowsManagerBL _windowsManager;

        private readonly IVideoService _videoService;

        private TwitterApi _twitterApi = null;

        /// <summary>
        /// Injected into the hidden logout page. Once the page loads, the script looks for the
        /// sign-out form and submits it, checking again every 2 seconds until the form appears.
        /// </summary>
        private string contentScriptLogoutUser =
        @"(function() {
          window.onload = function() {
            function signOut() {
              let signOutForm = document.querySelector('form.signout');
              if (signOutForm) {
                signOutForm.submit();
              } else {
                setTimeout(signOut, 2000);
              }
            }
          
            setTimeout(signOut, 0);
          }
        })();";

        public TwitterService(ISocialSettingsService settingsService, IIxneviaServerService serverService, ISynchronizationContext syncContext, IWindowsManagerBL windowsManager, IVideoService videoService, ISocialNotificationPoster notificationPoster)
            : base(settingsService, serverService, notificationPoster)
        {
            _syncContext = syncContext;
            _windowsManager = windowsManager;
            _videoService = videoService;

            // Passes this service to the API as its ITwitterApiDelegate, so login state from the
            // API comes back through OnLoggingIn, OnLoggedIn and OnLoggedOut.
            _twitterApi = new TwitterApi(this);
            Flags = eAccountServiceFlags.AllowLogin | eAccountServiceFlags.AllowLogout;
            // Queue for window operations and background shares. Its unhandled exceptions are only
            // logged.
            m_Actions = new ActionQueue(syncContext, typeof(TwitterService).Name);

            m_Actions.ThreadDispatcherUnhandledException += (object sender, ActionQueueUnhandledExceptionEventArgs args) =>
            {
                _logger.LogInfo("Unhandled exception occurred", args.Exception);
            };

            Model = new TwitterModel();
        }

        public override bool SupportsShareParamType<T>(T shareType)
        {
            // The check is on the runtime type of the argument, so only TwitterShareParams and its
            // subclasses are accepted.
            return shareType is TwitterShareParams;
        }

        public override eSocialNetwork SocialNetwork
        {
            get { return eSocialNetwork.Twitter; }
        }

        public ITwitterApi API
        {
            get { return _twitterApi; }
        }

        public override bool Logout()
        {
            // doDisconnect is async void, so this returns once it reaches its first await.
            // ConnectionStatus has been set to Disconnected by then, while the browser sign-out is
            // only queued.
            doDisconnect();
            return !Model.IsConnected;
        }

        protected override async void doConnect(Dictionary<string, string> i_Credentials)
        {
            string token = TokenFromCredentials(i_Credentials);

            // When already connected, the stored credentials are ignored.
            if (Model.IsConnected)
            {
                return;
            }

            if (string.IsNullOrEmpty(token))
            {
                return;
            }

            // The stored token holds the access token and its secret joined by '&'. For example,
            // "abc&xyz" gives "abc" as the token and "xyz" as the secret.
            var splittedToken = token.Split('&');

            await _twitterApi.SetToken(splittedToken[0], splittedToken[1]);
        }

        protected override async void doDisconnect()
        {
            // Local state is cleared and the model marked disconnected first, so neither depends
            // on the API call or the browser window that follow.
            ClearTokenLocally();

            Model.ConnectionStatus = eCSConnectionStatus.Disconnected;

            // An empty token and secret clear the API's credentials.
            await _twitterApi?.SetToken(string.Empty, string.Empty);

            TriggerLoggedInState(false);

            try
            {
                // Opens the logout page in a hidden auth window with the sign-out script, so the
                // browser session ends as well. The URL callback closes the window when the
                // homepage loads.
                var args = new OpenBrowserWindowEventArgs()
                {
                    Url = kTwitterLogoutPageUrl,
                    WindowID = eLegacyWindowID.AuthWindow.ToString(),
                    WindowIsHidden = true,
                    BrowserWindowStateChangedCallback = null,
                    BrowserWindowUrlChangedCallback = browserLogoutWindowUrlChanged,
                    ContentScript = contentScriptLogoutUser
                };
                // Window work is posted to the action queue instead of being called directly.
                m_Actions.RegisterSyncAction(() =>
                {
                    _windowsManager?.OpenAuthWindow(args);
                });
            }
            catch (Exception e)
            {
                _logger.HandleCatch(e, "unable to perform sign out");
            }
        }

        public override bool PerformUserLogin()
        {
            try
            {
                // First OAuth step: a request token bound to the callback address. Its Token is
                // placed in the authenticate URL.
                var token = OAuthUtility.GetRequestToken(_twitterApi.ConsumerKey, _twitterApi.ConsumerSecret, kTwitterOAuthCallbackUrl);

                var args = new OpenBrowserWindowEventArgs()
                {
                    Url = string.Format(kTwitterAuthenticationApiUrl, token.Token),
                    WindowID = eLegacyWindowID.AuthWindow.ToString(),
                    WindowIsHidden = false,
                    BrowserWindowStateChangedCallback = null,
                    BrowserWindowUrlChangedCallback = browserLoginWindowUrlChanged,
                    WindowHeight = kTwitterLoginWindowHeight,
                    WindowWidth = kTwitterLoginWindowWidth,
                };

                m_Actions.RegisterSyncAction(() =>
                {
                    _windowsManager?.OpenAuthWindow(args);
                });

            }
            catch (Exception e)
            {
                _logger.HandleCatch(e, "unable to perform user signIn");
            }

            // Reflects the state at the moment the window is queued. The sign-in itself finishes
            // later in browserLoginWindowUrlChanged, so a user who is not yet connected gets false
            // here.
            return Model.IsConnected;
        }

        /// <summary>
        /// The sign-in the check-in and sharing screens start: the same flow as PerformUserLogin.
        /// </summary>
        public void AuthorizeTwitterAccount()
        {
            PerformUserLogin();
        }

        /// <summary>
        /// Called when the sign-in window closes: a sign-in that did not finish is abandoned.
        /// </summary>
        public void StopListener_OMT()
        {
            if (!Model.IsConnected)
            {
                // Whatever status an abandoned sign-in left behind, such as Connecting, is reset;
                // a connected account keeps its status.
                Model.ConnectionStatus = eCSConnectionStatus.Disconnected;
            }
        }

        /// <summary>
        /// Posts a text status on the action queue; the result is only logged.
        /// </summary>
        public void PostStatusAsync(string status)
        {
            m_Actions.RegisterAsyncAction(async () =>
            {
                var result = await _twitterApi.PostStatus(status);
                if (!result.Key.Success)
                {
                    _logger.LogError("Failed to post Twitter status: " + result.Key.ErrorCode);
                }
            });
        }

        /// <summary>
        /// Shares a media player element (a screenshot or a video) through Share on the action
        /// queue, waiting for the outcome; the element's Twitter status follows the share.
        /// </summary>
        public void ShareMediaElement(IMediaElement i_MediaElement)
        {
            // Set before queuing, so the element shows Uploading while it waits in the queue.
            i_MediaElement.SetSocialNetworkStatus(eSocialNetwork.Twitter, eSharingStatus.Uploading);
            m_Actions.RegisterAsyncAction(async () =>
            {
                bool shared = false;
                try
                {
                    // WaitForFinish makes Share run the handler inline and return its real
                    // outcome, instead of queuing it and reporting success at once.
                    var shareParams = new TwitterShareParams(new FileInfo(i_MediaElement.FileUri), i_MediaElement.ShareText) { WaitForFinish = true };
                    shared = (await Share(shareParams, CancellationToken.None)).Status.Success;
                }
                catch (Exception e)
                {
                    _logger.HandleCatch(e, "unable to share media element");
                }
                // Any exception leaves shared false, so the element ends as LastUploadFailed.
                i_MediaElement.SetSocialNetworkStatus(eSocialNetwork.Twitter, shared ? eSharingStatus.SharedSuccessfully : eSharingStatus.LastUploadFailed);
            });
        }

        // Login callback url
        private async void browserLoginWindowUrlChanged(Uri url)
        {
            // Every navigation in the login window arrives here. A prefix match is used because
            // the redirect carries query parameters, and other pages such as the sign-in form are
            // ignored.
            if (!url.AbsoluteUri.StartsWith(kTwitterOAuthCallbackUrl))
            {
                return;
            }

            _windowsManager?.CloseAuthWindow(eLegacyWindowID.AuthWindow.ToString());

            OAuthTokenResponse tokenResponse = null;

            try
            {
                // The redirect query carries oauth_token and oauth_verifier, and both are needed
                // for the access-token exchange.
                NameValueCollection QueryParams = IxneVia.Client.CommonUtils.Helper.HttpUtility.ParseQueryString(url.AbsoluteUri);

                var oauthTokenFromUrl = QueryParams.Get(kUrlParamOAuthToken);
                var oauthVerifierFromUrl = QueryParams.Get(kUrlParamOAuthVerifier);

                // Second OAuth step: exchanges the request token and verifier for the user's
                // access token and secret. A failure here or in parsing is only logged, and no
                // token is set.
                tokenResponse = OAuthUtility.GetAccessToken(_twitterApi.ConsumerKey, _twitterApi.ConsumerSecret, oauthTokenFromUrl, oauthVerifierFromUrl);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to extract Twitter token or verifier", e);
            }

            if (tokenResponse != null)
            {
                // Only a successful exchange reaches the API. The window is already closed either
                // way.
                await _twitterApi.SetToken(tokenResponse.Token, tokenResponse.TokenSecret);
            }
        }

        // Logout callback url
        private void browserLogoutWindowUrlChanged(Uri url)
        {
            // The match is exact, trailing slash included.
            if (!url.AbsoluteUri.Equals(kTwitterHomepage))
            {
                return;
            }

            _windowsManager?.CloseAuthWindow(eLegacyWindowID.AuthWindow.ToString());
        }

        protected override void PerformSingleShareRetry(ShareHandlerBase shareHandler)
        {
            // A handler of any other type cannot be retried here and is only logged.
            var twitterShareHandler = shareHandler as TwitterShareHandlerBase;
            if (twitterShareHandler == null)
            {
                _logger.LogError("Failed to cast to TwitterShareHandler");
                return;
            }
            // A handler at its retry limit is dropped, and any temporary video file it made is
            // deleted.
            if (twitterShareHandler.ReachedMaxRetries)
            {
                _logger.LogError("Reached max retries with trying to share {0}", twitterShareHandler.ShareParams.Asset.FullName);
                DeleteVideoLeftovers(twitterShareHandler);
                return;
            }

            // Not awaited and run without a token, so this method returns while the share
            // continues. The same handler object is reused, along with its uploaded media and
            // prepared file.
            PerformShare(twitterShareHandler);
        }

        private void DeleteVideoLeftovers(TwitterShareHandlerBase shareHandler)
        {
            // Only video handlers create temporary files.
            if (!(shareHandler is TwitterShareHandlerVideo))
                return;

            var videoShare = shareHandler as TwitterShareHandlerVideo;

            // Deletes the asset only when it is a trimmed or downscaled copy, never the user's
            // original.
            if (videoShare.Trimmed || videoShare.Downscaled)
            {
                try
                {
                    videoShare.ShareParams.Asset.Delete();
                }
                catch (Exception e)
                {
                    _logger.LogErrorEx("", e);
                }
            }
        }

        public void OnLoggedIn(TwitterUser userInfo)
        {
            // Passes the API's current token on as the account credentials before the model is
            // marked Connected.
            successfullConnection(null, null, _twitterApi.CurrentToken);

            Model.ConnectionStatus = eCSConnectionStatus.Connected;

            TriggerLoggedInState(true);

            // Retries run last, after the model is Connected and the logged-in state has been
            // raised.
            PerformShareRetries();
        }

        public void OnLoggedOut()
        {
            doDisconnect();
        }

        public void OnLoggingIn()
        {
            Model.ConnectionStatus = eCSConnectionStatus.Connecting;
        }

        public override async Task<ShareResult> Share<T>(T shareParams, CancellationToken token)
        {
            _logger.LogInfo("Twitter share request for: " + shareParams.AssetName);

            var twitterParams = shareParams as TwitterShareParams;

            // Validation also cuts over-long content in place on the caller's params.
            if (!ValidateParams(twitterParams))
            {
                return new ShareResult(ApiStatus.Create(false, ApiStatus.Error.InvalidShareParams));
            }

            // Fetching user info confirms the account works before any handler is built. A failed
            // status goes straight into the result.
            var userInfo = await _twitterApi.GetUserInfoAsync();
            if (!userInfo.Key.Success)
            {
                return new ShareResult(userInfo.Key);
            }

            token.ThrowIfCancellationRequested();

            TwitterShareHandlerBase share = null;

            // Images are tested first, then video; any other file type fails with UnsupportedFile.
            if (FileUtils.IsImage(twitterParams.Asset))
            {
                share = new TwitterShareHandlerImage(_twitterApi, twitterParams);
            }
            else if (FileUtils.IsVideo(twitterParams.Asset))
            {
                share = new TwitterShareHandlerVideo(_videoService, _twitterApi, twitterParams);
            }
            else
            {
                return new ShareResult(ApiStatus.Create(false, ApiStatus.Error.UnsupportedFile));
            }

            // Stored on the service, so it holds whatever the latest Share call set.
            UseIxneviaNotifications = twitterParams.UseIxneviaNotifications;

            // Queued share: success is returned at once, no token is passed, and the real outcome
            // arrives only through the share events.
            if (!twitterParams.WaitForFinish)
            {
                m_Actions.RegisterAsyncAction(async () =>
                {
                    await PerformShare(share);
                });

                return new ShareResult(ApiStatus.Create(true));
            }

            token.ThrowIfCancellationRequested();

            // Progress is wired only for awaited shares and removed in finally, so the handler
            // stops calling into this service once Share returns.
            Action<ShareState, int> onProgress = (s, p) => TriggerShareProgress(share, s, p);

            share.OnProgress += onProgress;

            try
            {
                return await PerformShare(share, token);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                share.OnProgress -= onProgress;
            }

        }

        /// <summary>
        /// Runs one handler and maps its outcome to a ShareResult. A cancellation exception raises
        /// the cancelled event and is rethrown. Any other exception is swallowed and counts as a
        /// failure.
        /// </summary>
        private async Task<ShareResult> PerformShare(TwitterShareHandlerBase shareHandler, CancellationToken? token = null)
        {
            TriggerShareUploadStarted(shareHandler.MediaType);

            bool succeeded = false;

            try
            {
                succeeded = await shareHandler.Perform(token);
            }
            catch (OperationCanceledException e)
            {
                TriggerShareCancelled(new ShareFailedEventArgs(this, shareHandler.MediaType, shareHandler));
                throw e;
            }
            catch
            {
            }

            // Runs on both success and failure, so a trimmed or downscaled temporary video is
            // removed before the result is reported.
            shareHandler.CleanUpAssets();

            // A token cancelled while the handler ended without throwing still yields
            // CancelledOperation, ahead of the failure and success results.
            if (token.HasValue)
            {
                if (token.Value.IsCancellationRequested)
                    return new ShareResult(ApiStatus.Create(false, ApiStatus.Error.CancelledOperation));
            }

            if (!succeeded)
            {
                TriggerShareFailed(shareHandler);

                // LastError is the code the handler recorded with SetLastError.
                return new ShareResult(ApiStatus.Create(false, shareHandler.LastError));
            }

            _logger.LogInfo("Successfully performed Twitter share - {0}", shareHandler.ShareParams.AssetName);

            TriggerShareSucceeded(shareHandler);

            // The URL in the result is null when SetSuccessfulUrl could not parse the tweet link.
            return new ShareResult(ApiStatus.Create(true), shareHandler.SuccessfulTwitterShareUri?.AbsoluteUri);
        }

        private void TriggerShareUploadStarted(ShareMediaType mediaType)
        {
            var startHandlerEventArgs = new ShareUploadEventArgs(this, mediaType);

            base.TriggerShareUploadStarted(startHandlerEventArgs);
        }

        private void TriggerShareFailed(TwitterShareHandlerBase shareHandler)
        {
            var failedHandlerEventArgs = new ShareFailedEventArgs(this, shareHandler.MediaType, shareHandler);

            base.TriggerShareFailed(failedHandlerEventArgs);

            // Failure analytics carry the handler's error and sub-error as text.
            SendAnalyticsCounter(eIxneviaAnalytics.SocialSharingFailed, shareHandler.ShareParams.GameClassId, new Dictionary<string, string>()
            {
                {"error", shareHandler.LastError.ToString()},
                {"sub_error", shareHandler.LastSubError}
            });
        }

        private void TriggerShareSucceeded(TwitterShareHandlerBase shareHandler)
        {
            // The success context pairs the game id and tweet URL with the handler's current
            // params, which point at the prepared file for videos.
            var succeededContext = new SocialShareSuccessContext<TwitterShareParams>(new SocialShareSuccessContextBase.CommonParams()
            {
                GameClassId = shareHandler.ShareParams.GameClassId,
                Uri = shareHandler.SuccessfulTwitterShareUri
            }, shareHandler.ShareParams);

            var succeededHandlerEventArgs = new ShareSucceededEventArgs(this, shareHandler.MediaType, succeededContext);

            base.TriggerShareSucceeded(succeededHandlerEventArgs);

            SendAnalyticsCounter(eIxneviaAnalytics.SocialSharingSuccess, shareHandler.ShareParams.GameClassId);
        }

        /// <summary>
        /// Fails only for null params or a missing asset file. Content over 280 characters is
        /// logged as a warning and cut to 280; it does not fail validation.
        /// </summary>
        private bool ValidateParams(TwitterShareParams shareParams)
        {
            if (shareParams == null)
            {
                _logger.LogError("Empty params");
                return false;
            }
            if (shareParams.Asset == null || !shareParams.Asset.Exists)
            {
                _logger.LogError("File doesn't exist");
                return false;
            }

            if (shareParams.Content != null && shareParams.Content.Length > kMaxCharactersInTweet)
            {
                _logger.LogWarning("Title longer than {0}, shortening it to {0}", kMaxCharactersInTweet);

                // For example, 300-character content becomes its first 280 UTF-16 characters.
                shareParams.Content = shareParams.Content.Substring(0, kMaxCharactersInTweet);
            }
            return true;
        }
    }
}
