/*
 * Connects a user's YouTube account through a browser OAuth login and queues video shares for
 * upload. PerformUserLogin opens an auth window; when it reaches the callback URL, the token is
 * read from the URL, its state is checked against this instance's GUID, the token is given to the
 * API and then validated for three required scopes, and a failed check disconnects. Share checks
 * params, login and the first channel, then queues a YouTubeShareHandlerVideo and returns at once;
 * outcomes come back through share events and analytics, and failed shares return through
 * PerformSingleShareRetry. Disconnecting clears the saved token, revokes it remotely and resets
 * the connection state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.EventArgs.Social;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.SocialAdapters.Common;
using IxneVia.Client.BL.SocialAdapters.Common.Share;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.BL.YouTubeAdapters.Api;
using IxneVia.Client.BL.YouTubeAdapters.ShareHandlers;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxneVia.Client.BL.YouTubeAdapters
{
    public class YouTubeService : AccountServiceBase, IYouTubeApiDelegate
    {
        // strings for 'state' of OAuth (or CSRF token)
        private string _uniqueStateChallenge = Guid.NewGuid().ToString();

        // Config Settings for YouTube Api
        private const string kYouTubeClientId = "YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com";
        private const string kGoogleOAuthBaseUrl = "https://accounts.google.com/o/oauth2";
        /// <summary>
        /// An implicit-flow request: the placeholders take the client id, the state challenge, the
        /// space-separated scopes and the redirect URL, and response_type=token makes the token
        /// come back in the redirect URL's fragment rather than as a code.
        /// </summary>
        private const string kYouTubeAuthenticationApiUrl = "https://accounts.google.com/o/oauth2/v2/auth?client_id={0}" + "&state={1}"+ "&scope={2}" + "&include_granted_scopes=true" + "&redirect_uri={3}"+ "&response_type=token";
        private const string kYouTubeTokenRevokeUrl = "https://accounts.google.com/o/oauth2/revoke?token={0}";
        private const string kYouTubeUploadScope = "https://www.googleapis.com/auth/youtube.upload";
        private const string kYouTubeProfileScope = "https://www.googleapis.com/auth/userinfo.profile";
        private const string kYouTubeViewScope = "https://www.googleapis.com/auth/youtube.readonly";
        private const string kYouTubeTokenValidationUrl = "https://www.googleapis.com/oauth2/v3/tokeninfo?access_token={0}";
        /// <summary>
        /// Serves both as the redirect_uri sent in the auth request and as the prefix that
        /// browserLoginWindowUrlChanged watches for.
        /// </summary>
        private const string kYouTubeOAuthCallbackUrl = "https://www.social-login.example/pages/social-login/youtube";
        private const string kUrlParamOAuthToken = "access_token";
        private const string kUrlParamOAuthExpiry = "expires_in";
        private const string kUrlParamOAuthTokenType = "token_type";
        private const string kUrlParamOAuthScope = "scope";
        private const int kYouTubeLoginWindowWidth = 550;
        private const int kYouTubeLoginWindowHeight = 710;

        // Logging
        private static readonly ILogger _logger = LogHelper.GetLogger(false);  // common static logger (for all instances)

        //Common
        private ISynchronizationContext _syncContext;
        /// <summary>
        /// Created in the constructor with this service as its delegate; its token is the one this
        /// class sets, validates and revokes.
        /// </summary>
        private YouTubeApi _youTubeApi;

        public YouTubeService(ISynchronizationContext syncContext)
        {
            _syncContext = syncContext;
            _youTubeApi = new YouTubeApi(this);
            // Opening the auth window and every share upload run through this queue; unhandled
            // exceptions from its thread are only logged.
            m_Actions = new IxneVia.Client.BL.Framework.ActionQueue(syncContext, typeof(YouTubeService).Name, false);
            Flags = IxneVia.BL.Interfaces.Enums.eAccountServiceFlags.Connectable | IxneVia.BL.Interfaces.Enums.eAccountServiceFlags.Postable;
            m_Actions.ThreadDispatcherUnhandledException += (object sender, IxneVia.Client.BL.Framework.ActionQueueUnhandledExceptionEventArgs args) =>
            {
                _logger.LogInfo("Unhandled exception occurred", args.Exception);
            };

            Model = new YouTubeModel(this);
        }

        public override IxneVia.BL.Interfaces.Enums.eSocialNetwork SocialNetwork
        {
            get { return IxneVia.BL.Interfaces.Enums.eSocialNetwork.YouTube; }
        }

        public IYouTubeApi API
        {
            get { return _youTubeApi; }
        }

        #region Login/Logout needs

        /// <summary>
        /// Records the account, marks the connection successful with the API's current token and
        /// sets Connected before retrying pending shares, so the retries start only once the
        /// service counts as connected.
        /// </summary>
        public void OnLoggedIn(YouTubeUser userInfo)
        {
            Model.internalSetLoggedInUser(new YouTubeAccount(this, userInfo));
            successfullConnection(null, null, _youTubeApi.CurrentToken);
            Model.ConnectionStatus = IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.Connected;
            TriggerLoggedInState(true);
            PerformShareRetries();
        }

        public void OnLoggedOut()
        {
            doDisconnect();
        }

        public void OnLoggingIn()
        {
            Model.ConnectionStatus = IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.Connecting;
        }

        /// <summary>
        /// Returns true when the disconnect left the model not connected.
        /// </summary>
        public bool Logout()
        {
            doDisconnect();
            return !Model.IsConnected;
        }

        /// <summary>
        /// Restores a session from stored credentials: nothing happens when already connected or
        /// when no token is found, and otherwise the token is only handed to the API, with no
        /// connected state set here.
        /// </summary>
        protected override void doConnect(Dictionary<string, string> i_Credentials)
        {
            string token = TokenFromCredentials(i_Credentials);

            if (Model.IsConnected)
            {
                return; // connected already
            }

            if (string.IsNullOrEmpty(token))
            {
                // no such settings
                return;
            }

            _youTubeApi.SetToken(token);
        }

        /// <summary>
        /// The saved token is cleared before revocation; RevokeToken is fire-and-forget, so the
        /// state turns Disconnected without waiting for the remote call.
        /// </summary>
        protected override void doDisconnect()
        {
            ClearTokenLocally();
            if (!string.IsNullOrEmpty(_youTubeApi.CurrentToken))
            {
                RevokeToken(_youTubeApi.CurrentToken);
            }
            _youTubeApi.SetToken(string.Empty);
            TriggerLoggedInState(false);
            Model.ConnectionStatus = IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.Disconnected;
        }

        private void ClearTokenLocally()
        {
            IxneVia.Client.BL.Framework.Settings.SettingsBL.StaticAccounts.Credentials_YouTubeEncryptedAccessToken.Value = string.Empty;
            IxneVia.Client.BL.Framework.Settings.SettingsBL.StaticAccounts.SaveAsync();
        }

        /// <summary>
        /// Returns the same setting that ClearTokenLocally empties.
        /// </summary>
        protected override SettingsProperty<string> getTokenSettings()
        {
            return IxneVia.Client.BL.Framework.Settings.SettingsBL.StaticAccounts.Credentials_YouTubeEncryptedAccessToken;
        }

        #endregion

        /// <summary>
        /// Login finishes later in browserLoginWindowUrlChanged, so the value returned here
        /// reflects the state when the window was requested, not the result of this login.
        /// </summary>
        public override bool PerformUserLogin()
        {
            try
            {
                //The following calls will ask Google servers to authenticate
                //the user.
                string scopes = string.Format("{0} {1} {2}", kYouTubeProfileScope, kYouTubeUploadScope, kYouTubeViewScope);
                // Scopes are joined with spaces in the order profile, upload, read-only;
                // ValidateToken later requires all three.
                string url = string.Format(kYouTubeAuthenticationApiUrl, kYouTubeClientId, _uniqueStateChallenge, scopes, kYouTubeOAuthCallbackUrl);

                OpenBrowserWindowEventArgs args = new OpenBrowserWindowEventArgs()
                {
                    Url = url,
                    WindowID = IxneVia.BL.Interfaces.Enums.eLegacyWindowID.YouTubeConnect.ToString(),
                    WindowIsHidden = false,
                    BrowserWindowStateChangedCallback = null,
                    BrowserWindowUrlChangedCallback = browserLoginWindowUrlChanged,
                    WindowHeight = kYouTubeLoginWindowHeight,
                    WindowWidth = kYouTubeLoginWindowWidth
                };

                // The window is opened inside a queued action, so exceptions thrown when it runs
                // are not caught by the surrounding try.
                m_Actions.RegisterSyncAction(() =>
                {
                    LoginSession.Instance.WindowsManagerBL.OpenAuthWindow(args);
                });

            }
            catch (Exception e)
            {
                _logger.HandleCatch(e, "unable to perform user signIn");
            }


            return Model.IsConnected;
        }

        /// <summary>
        /// Called on each navigation of the auth window; any URL outside the callback prefix is
        /// ignored, so the window stays open through the provider's own pages.
        /// </summary>
        private async void browserLoginWindowUrlChanged(Uri url)
        {

            if (!url.AbsoluteUri.StartsWith(kYouTubeOAuthCallbackUrl))
            {
                return;
            }

            // The window is closed before anything is parsed, so a parse or state failure still
            // ends the login window.
            LoginSession.Instance.WindowsManagerBL.CloseAuthWindow(IxneVia.BL.Interfaces.Enums.eLegacyWindowID.YouTubeConnect.ToString());

            try
            {
                var kvp = HttpUtility.ParseQueryString(url.AbsoluteUri);

                // Get the OAuth and Access token
                string token = kvp.Get(kUrlParamOAuthToken);
                string expiryTime = kvp.Get(kUrlParamOAuthExpiry);

                //grab state since not easily accesible - there is an access_token inside
                string state = ExtractStateFromUrlFragment(url.Fragment);

                //verify the 'state' to verify the challenge codes
                if (string.IsNullOrEmpty(state) || !state.Equals(_uniqueStateChallenge))
                {
                    // A missing or mismatched state ends the login here, before any token reaches
                    // the API.
                    _logger.LogError("failed to perform login (invalid state)");
                    return;
                }

                //check the access granted
                string accessScopes = kvp.Get(kUrlParamOAuthScope);

                // The token is given to the API before it is validated; if the check fails,
                // doDisconnect revokes whatever token the API holds and then empties it.
                _youTubeApi.SetToken(token);

                //validate the access token
                if (!await ValidateToken(token))
                {
                    doDisconnect();
                    _youTubeApi.Disconnect();
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to extract Twitter token or verifier", e);
            }

        }

        /// <summary>
        /// Asks the tokeninfo endpoint about the token and returns false on a failed request, an
        /// empty body, an "error" field, a missing scope field or any required scope absent. Scopes
        /// are matched as substrings of the returned scope string, so a string holding only the
        /// upload and profile scopes fails for lack of the read-only one.
        /// </summary>
        private async Task<bool> ValidateToken(string token)
        {
            var result = await _youTubeApi.PerformApiRequest(string.Format(kYouTubeTokenValidationUrl, token));
            if (!result.Key.Success || string.IsNullOrEmpty(result.Value.Body))
            {
                _logger.LogError("Failed to validate user token");
                return false;
            }

            var joResponse = (JObject)JsonConvert.DeserializeObject(result.Value.Body);
            if (joResponse["error"] != null)
            {
                return false;
            }

            string accessScopes = joResponse[kUrlParamOAuthScope] != null ? joResponse[kUrlParamOAuthScope].ToString() : string.Empty;
            if (string.IsNullOrEmpty(accessScopes))
            {
                return false;
            }

            // take the authorized scopes that are returned, parse them into the list that they are
            if (!accessScopes.Contains(kYouTubeUploadScope) ||
                !accessScopes.Contains(kYouTubeProfileScope) ||
                !accessScopes.Contains(kYouTubeViewScope))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the state by position only, assuming the fragment starts with "#state=": it skips
        /// seven characters and stops before the first '&amp;', or the first '?' when there is no
        /// '&amp;'. For "#state=abc&amp;access_token=x", '&amp;' is at 10, scopeIndex becomes 4,
        /// and Substring(7, 3) gives "abc". Null is returned, with a log line, when there is no
        /// leading '#' or neither separator exists.
        /// </summary>
        private string ExtractStateFromUrlFragment(string urlFragment)
        {
            if (!urlFragment.StartsWith("#"))
            {
                _logger.LogError("failed to perform login (no hash??)");
                return null;
            }

            int scopeIndex = urlFragment.IndexOf('&');
            if (scopeIndex == -1)
            {
                scopeIndex = urlFragment.IndexOf('?');
            }

            if (scopeIndex == -1)
            {
                _logger.LogError("failed to perform login (no scope??)");
                return null;
            }

            const int stateLength = 1;
            scopeIndex -= "state=".Length;
            return urlFragment.Substring("state=".Length + stateLength, scopeIndex - stateLength);
        }

        /// <summary>
        /// async void and fire-and-forget: a NetworkError schedules another attempt after two
        /// seconds, repeating for as long as that error persists, while any other failure ends with
        /// no further log.
        /// </summary>
        private async void RevokeToken(string token)
        {
            _logger.LogInfo("Revoking YouTube token...");

            var result = await _youTubeApi.PerformApiRequest(string.Format(kYouTubeTokenRevokeUrl, token));
            if (!result.Key.Success)
            {
                if (result.Key.ErrorCode == ApiStatus.Error.NetworkError)
                {
                    await Task.Delay(2000).ContinueWith(t =>
                    {
                        RevokeToken(token);
                    });
                }

                return;
            }

            _logger.LogInfo("Token revoked successfully.");
        }

        /// <summary>
        /// A handler of another type is logged and dropped. The same handler is reused, so its
        /// params already point at any trimmed file and the retry doesn't trim again; once retries
        /// are exhausted that trimmed file is deleted instead.
        /// </summary>
        protected override void PerformSingleShareRetry(ShareHandlerBase shareHandler)
        {
            var youTubeShareHandler = shareHandler as YouTubeShareHandlerVideo;
            if (youTubeShareHandler == null)
            {
                _logger.LogError("Failed to cast to YouTubeShareHandlerVideo");
                return;
            }

            if (youTubeShareHandler.ReachedMaxRetries)
            {
                _logger.LogError("Reached max retries with trying to share {0}", youTubeShareHandler.ShareParams.Asset.FullName);
                // In case there are no more retries, handle removing the bookmark, if trimmed
                DeleteTrimmedVideo(youTubeShareHandler);
                return;
            }

            // Perform retry
            PerformShare(youTubeShareHandler);
        }

        /// <summary>
        /// Follows the same rule as CleanUpAssets: only a file produced by trimming is deleted, and
        /// a failed delete is only logged.
        /// </summary>
        private void DeleteTrimmedVideo(YouTubeShareHandlerVideo shareHandler)
        {
            var youTubeShareHandler = shareHandler;
            if (!shareHandler.Trimmed)
            {
                return;
            }

            try
            {
                youTubeShareHandler.ShareParams.Asset.Delete();
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("", e);
            }
        }

        /// <summary>
        /// Shares a video to the current user logged in.
        /// </summary>
        /// <param name="shareParams">The video and the details to share.</param>
        public async Task<YouTubeApiStatus> Share(YouTubeShareParams shareParams)
        {
            // Checks run in order: disabled service, params, login, channel, file type; the first
            // one that fails decides the returned error.
            if (_isDisabled)
            {
                return YouTubeApiStatus.Create(false, ApiStatus.Error.ServiceDisabled);
            }

            _logger.LogInfo("YouTube share request for file: {0}", shareParams.Asset.FullName);
            if (!ValidateParams(shareParams))
            {
                return YouTubeApiStatus.Create(false, ApiStatus.Error.InvalidShareParams);
            }

            //Check the user is still authenticated
            var resultUserInfo = await _youTubeApi.GetUserInfoAsync();
            if (!resultUserInfo.Key.Success)
            {
                _logger.LogInfo("User logged out of YouTube when trying to share " + shareParams.Asset.Name);

                //If not authenticated do not attempt to retry YouTube Share because it might return success after user logs-in to the app again
                if (resultUserInfo.Key.ErrorCode != ApiStatus.Error.UnknownError)
                {
                    // A failed user-info call ends the share without queuing any retry;
                    // UnknownError is reported as Disconnected, and every other error code is
                    // passed through unchanged.
                    return YouTubeApiStatus.Create(false, resultUserInfo.Key.ErrorCode);
                }
                return YouTubeApiStatus.Create(false, ApiStatus.Error.Disconnected);
            }



            //Check the user has a connected Gaming Channel
            var resultListOfChannels = await _youTubeApi.GetUserChannelsAsync();
            if(!resultListOfChannels.Key.Success)
            {
                _logger.LogError("Failed checking user's YouTube channels");
                return YouTubeApiStatus.Create(false, resultListOfChannels.Key.ErrorCode);
            }
            if (!ValidateUserChannel(resultListOfChannels.Value))
            {
                _logger.LogInfo("User does not have any eligible YouTube channels");
                return YouTubeApiStatus.Create(false, YouTubeApiStatus.YouTubeErrorCodes.NoChannels);
            }
            
            YouTubeShareHandlerVideo shareHandlerVideo = null;
            if (!FileUtil.IsVideo(shareParams.Asset))
            {
                return YouTubeApiStatus.Create(false, ApiStatus.Error.UnsupportedFile);
            }

            // The Ok returned below only means the upload was queued; success or failure arrives
            // later through the share events.
            shareHandlerVideo = new YouTubeShareHandlerVideo(_youTubeApi, shareParams);
            //Asynchronously perform the share (threaded)
            PerformShare(shareHandlerVideo);

            //Return success status as no errors occured
            return YouTubeApiStatus.Create(true, ApiStatus.Error.Ok);
        }

        /// <summary>
        /// Each upload is an async action on the queue. A failed Perform keeps any trimmed file for
        /// a later retry, and only success runs CleanUpAssets before the succeeded event.
        /// </summary>
        private void PerformShare(YouTubeShareHandlerVideo shareHandler)
        {
            m_Actions.RegisterAsyncAction(async () =>
            {
                TriggerShareUploadStarted(shareHandler.MediaType);

                // perform
                if (!await shareHandler.Perform())
                {
                    TriggerShareFailed(shareHandler);
                    return;
                }

                // Clean up assets
                shareHandler.CleanUpAssets();

                _logger.LogInfo("Successfully performed YouTube share - {0}", shareHandler.ShareParams.Asset.FullName);
                TriggerShareSucceeded(shareHandler);
            });
        }

        private void TriggerShareUploadStarted(IxneVia.BL.Interfaces.Enums.Social.ShareMediaType mediaType)
        {
            var evArgs = new ShareUploadEventArgs(this, mediaType);

            base.TriggerShareUploadStarted(evArgs);
        }

        private void TriggerShareFailed(YouTubeShareHandlerVideo shareHandler)
        {
            var evArgs = new ShareFailedEventArgs(this, shareHandler.MediaType, shareHandler);

            base.TriggerShareFailed(evArgs);
            // Reports the handler's last error and sub-error to analytics together with its game
            // class id.
            SendAnalyticsCounter(eIxneviaAnalytics.IntelUploadFailed,
                                 shareHandler.ShareParams.GameClassId,
                                 new Dictionary<string, string> { { "error", shareHandler.LastError.ToString() }, { "sub_error", shareHandler.LastSubError } });
        }

        private void TriggerShareSucceeded(YouTubeShareHandlerVideo shareHandler)
        {
            // Uri can be null here when the upload's returned URL could not be parsed.
            var context = new SocialShareSuccessContext<YouTubeShareParams>(new SocialShareSuccessContextBase.CommonParams
            {
                GameClassId = shareHandler.ShareParams.GameClassId,
                Uri = shareHandler.SuccessfulYouTubeShareUri
            }, shareHandler.ShareParams);
            var evArgs = new ShareSucceededEventArgs(this, shareHandler.MediaType, context);

            base.TriggerShareSucceeded(evArgs);

            SendAnalyticsCounter(eIxneviaAnalytics.IntelUploaded, shareHandler.ShareParams.GameClassId, null);
        }

        /// <summary>
        /// A trim with equal start and end times passes; only a start after the end is rejected.
        /// </summary>
        private bool ValidateParams(YouTubeShareParams shareParams)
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

            if (string.IsNullOrEmpty(shareParams.Title))
            {
                _logger.LogError("Title is missing or empty");
                return false;
            }

            if (shareParams.Trimming != null && shareParams.Trimming.startTime > shareParams.Trimming.endTime)
            {
                _logger.LogError("Trim start time after end time");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the first channel counts: it must be non-null with a Status whose Linked flag is
        /// set, so a list whose first entry is unlinked fails even if a later one is linked.
        /// </summary>
        private bool ValidateUserChannel(List<YouTubeChannel> channels)
        {
            if(channels == null || channels.Count == 0)
            {
                return false;
            }

            YouTubeChannel firstChannel = channels[0];
            if (firstChannel == null)
            {
                return false;
            }

            if(firstChannel.Status == null || !firstChannel.Status.Linked)
            {
                return false;
            }

            return true;
        }
    }
}
