/*
 * Connects the client to Gfycat through a browser OAuth flow and uploads videos to it.
 * PerformUserLogin opens an auth window, and browserWindowUrlChangedCallback checks its redirect
 * and hands a valid token to GfycatApi. The service passes itself to GfycatApi as its delegate and
 * implements OnLoggingIn, OnLoggedIn and OnLoggedOut. Share validates and trims the video, picks a
 * handler depending on whether user info is available, and queues the upload on m_Actions.
 * PerformShare then raises the started, failed or succeeded events and sends analytics. Failed
 * shares come back through PerformSingleShareRetry, and pending retries are resumed after each
 * login.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.EventArgs.Social;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Enums.Social;
using IxneVia.Client.BL.Analytics;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.ServicesRelation.LoginHandler;
using IxneVia.Client.BL.SocialAdapters.Common;
using IxneVia.Client.BL.SocialAdapters.Common.Share;
using IxneVia.Client.BL.SocialAdapters.Common.VideoPage;
using IxneVia.Client.BL.SocialAdapters.Twitter;
using IxneVia.Client.BL.SocialAdapters.Twitter.ShareHandlers;
using IxneVia.Client.CommonUtils.Helper;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.ODK.Services.Social;
using ODKv2API;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.BL.Drawings;
using IxneVia.Client.BL.GfycatAdapters.Api;
using IxneVia.Client.BL.GfycatAdapters.ShareHandlers;

namespace IxneVia.Client.BL.GfycatAdapters
{
    public class GfycatService : AccountServiceBase, IGfycatApiDelegate
    {
        private const string kIxneviaGfycatClientId = "YOUR_GFYCAT_CLIENT_ID";
        /// <summary>
        /// The format slots are the client id, the per-instance state challenge and the redirect
        /// URI. response_type=token returns the token in the redirect's URL fragment, which
        /// ExtractTokenFromUrlFragment reads.
        /// </summary>
        private const string kGfycatLoginPageUrl = "https://gfycat.com/oauth/authorize?client_id={0}&scope=all&state={1}&response_type=token&redirect_uri={2}";
        /// <summary>
        /// Used as the redirect target. browserWindowUrlChangedCallback treats any URL starting
        /// with this value as the end of the auth flow.
        /// </summary>
        private const string kAboutBlank = "about:blank";
        private const string kUrlParamError = "error";
        private const string kUrlParamState = "state";
        private const string kUrlParamDisconnect = "disconnect";
        /// <summary>
        /// ValidateParams cuts longer titles down to this many characters instead of rejecting
        /// them.
        /// </summary>
        private const int kMaxTitleLength = 140;

        private static readonly ILogger _logger = LogHelper.GetLogger(false);

        private ISynchronizationContext _syncContext;

        /// <summary>
        /// Random value created per instance and sent as the OAuth state. A redirect whose state is
        /// empty or differs from this value is rejected.
        /// </summary>
        private string _uniqueStateChallenge = Guid.NewGuid().ToString();
        /// <summary>
        /// Length of the default trim segment: when no TrimParams are given, TrimVideo keeps only
        /// the first 60000 ms of the video.
        /// </summary>
        public const int DefaultMaxVideoLengthInMS = 60000;
        private GfycatApi _gfycatApi;

        /// <summary>
        /// Injected into the hidden window that doDisconnect opens. It removes access_token from
        /// the page's localStorage, then navigates to about:blank?disconnect, so
        /// browserWindowUrlChangedCallback closes the window without parsing a token.
        /// </summary>
        private string contentScriptDeleteToken = "(function() {\r\n" +
"          var theLocalStorage = window.localStorage;\r\n" +
"          function tryRemovingToken() {\r\n" +
"            if (typeof theLocalStorage != 'undefined') {\r\n" +
"              theLocalStorage.removeItem('access_token');\r\n" +
"            }\r\n" +
"\r\n" +
"            window.location = 'about:blank?disconnect';\r\n" +
"          }\r\n" +
"          \r\n" +
"          tryRemovingToken();\r\n" +
"        })();";

        /// <summary>
        /// Creates the API with this instance as its delegate and builds the action queue on the
        /// given sync context. Exceptions that escape queued actions reach the handler attached
        /// here, which logs them.
        /// </summary>
        public GfycatService(ISynchronizationContext syncContext)
        {
            _syncContext = syncContext;
            _gfycatApi = new GfycatApi(this);
            Flags = eAccountServiceFlags.Login | eAccountServiceFlags.Share;
            m_Actions = new ActionQueue(syncContext, typeof(GfycatService).Name, false);

            m_Actions.ThreadDispatcherUnhandledException += (sender, args) =>
            {
                _logger.LogInfo("Unhandled exception occurred", args.Exception);
            };

            Model = new GfycatModel(this);
        }

        public override eSocialNetwork SocialNetwork
        {
            get { return eSocialNetwork.Gfycat; }
        }

        public IGfycatApi API
        {
            get
            {
                return _gfycatApi;
            }
        }

        /// <summary>
        /// Opens the visible login window through a queued sync action and returns
        /// Model.IsConnected as it stands at the time of the call. The token arrives later, through
        /// browserWindowUrlChangedCallback.
        /// </summary>
        public override bool PerformUserLogin()
        {
            try
            {
                string url = String.Format(kGfycatLoginPageUrl, kIxneviaGfycatClientId, _uniqueStateChallenge, kAboutBlank);

                var browserArgs = new OpenBrowserWindowEventArgs()
                {
                    Url = url,
                    WindowID = eLegacyWindowID.GfycatLogin.ToString(),
                    WindowIsHidden = false,
                    BrowserWindowStateChangedCallback = null,
                    BrowserWindowUrlChangedCallback = browserWindowUrlChangedCallback
                };

                m_Actions.RegisterSyncAction(() =>
                {
                    LoginSession.Instance.WindowsManagerBL.OpenAuthWindow(browserArgs);
                });
            }
            catch (Exception e)
            {
                _logger.HandleCatch(e, "unable to perform user signIn");
            }

            return Model.IsConnected;
        }

        /// <summary>
        /// doDisconnect sets NotConnected synchronously before it queues the hidden window, so this
        /// normally returns true right away.
        /// </summary>
        public bool Logout()
        {
            doDisconnect();
            return !Model.IsConnected;
        }


        /// <summary>
        /// Returns Ok as soon as the upload is queued, not when it finishes; the share events
        /// raised by PerformShare report the result. Returns InvalidShareParams or ExceedsMaxSize
        /// early, before anything is queued.
        /// </summary>
        public async Task<ApiStatus> Share(GfycatShareParams shareParams)
        {
            _logger.LogInfo("Gfycat share request for file: {0}", shareParams.Asset.FullName);

            if (!ValidateParams(shareParams))
            {
                return ApiStatus.Create(false, ApiStatus.Error.InvalidShareParams);
            }

            // TrimVideo may return the original params unchanged, so the size check below applies
            // to whichever file will actually be uploaded.
            GfycatShareParams trimmedParams = await TrimVideo(shareParams);

            // The limit is 100 MiB: 100 * 1024 * 1024 = 104,857,600 bytes.
            if (trimmedParams.Asset.Length > (100 * 1024 * 1024))
            {
                _logger.LogError("Failed to share video to Gfycat - ExceedsMaxSize");
                return ApiStatus.Create(false, ApiStatus.Error.ExceedsMaxSize);
            }

            GfycatShareHandlerBase shareHandler = null;
            // When user info is available the upload goes through the user-page handler, which
            // checks on retries that the same user is still logged in. Otherwise
            // GfycatShareHandlerIxneviaPage is used.
            var userInfo = await _gfycatApi.GetUserInfoAsync();
            if (userInfo.Value != null)
            {
                shareHandler = new GfycatShareHandlerUserPage(_gfycatApi, trimmedParams, userInfo.Value);
            }
            else
            {
                shareHandler = new GfycatShareHandlerIxneviaPage(_gfycatApi, trimmedParams);
            }

            PerformShare(shareHandler);
            return ApiStatus.Create(true, ApiStatus.Error.Ok);
        }

        /// <summary>
        /// Restores a session from stored credentials by handing the token to the API. Does nothing
        /// when the model is already connected or when the credentials hold no token.
        /// </summary>
        protected override void doConnect(Dictionary<string, string> i_Credentials)
        {
            string token = TokenFromCredentials(i_Credentials);
            string username = UsernameFromCredentials(i_Credentials);

            if (Model.IsConnected)
            {
                // apparently connect was called when user is already logged in. 
                return;
            }

            if (string.IsNullOrEmpty(token))
            {
                return;
            }

            _gfycatApi.SetToken(token);
        }

        /// <summary>
        /// Clears the token in settings and in the API, and marks the model NotConnected, before
        /// queuing a hidden window that runs contentScriptDeleteToken. That script removes the
        /// token kept in the page's localStorage.
        /// </summary>
        protected override void doDisconnect()
        {
            ClearTokenLocally();
            _gfycatApi.SetToken(string.Empty);
            TriggerLoggedInState(false);
            Model.ConnectionStatus = eCSConnectionStatus.NotConnected;

            try
            {
                var browserArgs = new OpenBrowserWindowEventArgs()
                {
                    Url = kGfycatLoginPageUrl,
                    WindowID = eLegacyWindowID.GfycatLogin.ToString(),
                    WindowIsHidden = true,
                    BrowserWindowStateChangedCallback = null,
                    BrowserWindowUrlChangedCallback = browserWindowUrlChangedCallback,
                    ContentScript = contentScriptDeleteToken
                };

                m_Actions.RegisterSyncAction(() =>
                {
                    LoginSession.Instance.WindowsManagerBL.OpenAuthWindow(browserArgs);
                });
            }
            catch (Exception e)
            {
                _logger.HandleCatch(e, "unable to perform sign out");
            }
        }

        protected override SettingsProperty<string> getTokenSettings()
        {
            return SettingsBL.StaticAccounts.Credentials_GfycatEncryptedToken;
        }

        #region Login

        /// <summary>
        /// Ignores navigations until the redirect reaches about:blank, then closes the auth window.
        /// The disconnect navigation stops here. Otherwise an error parameter or a wrong state
        /// aborts the login, and only after both checks pass is the token taken from the fragment
        /// and passed to the API. Exceptions during parsing are logged.
        /// </summary>
        private void browserWindowUrlChangedCallback(Uri url)
        {
            if (!url.AbsoluteUri.StartsWith(kAboutBlank))
            {
                return;
            }

            LoginSession.Instance.WindowsManagerBL.CloseAuthWindow(eLegacyWindowID.GfycatLogin.ToString());
            if (url.AbsoluteUri.EndsWith(kUrlParamDisconnect))
            {   // clicked disconnect 
                return;
            }

            try
            {
                string error = HttpUtility.ParseQueryString(url.AbsoluteUri).Get(kUrlParamError);
                if (!string.IsNullOrEmpty(error))
                {
                    _logger.LogError("failed to perform login ({0})", error);
                    return;
                }

                string state = HttpUtility.ParseQueryString(url.AbsoluteUri).Get(kUrlParamState);
                if (string.IsNullOrEmpty(state) || !state.Equals(_uniqueStateChallenge))
                {
                    _logger.LogError("failed to perform login (invalid state)");
                    return;
                }

                string token = ExtractTokenFromUrlFragment(url.Fragment);
                _gfycatApi.SetToken(token);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("failed to extract Gfycat token", e);
            }
        }

        /// <summary>
        /// Empties the stored encrypted token and starts an asynchronous save without awaiting it.
        /// </summary>
        private void ClearTokenLocally()
        {
            SettingsBL.StaticAccounts.Credentials_GfycatEncryptedToken.Value = string.Empty;
            SettingsBL.StaticAccounts.SaveAsync();
        }

        #endregion

        #region Share

        /// <summary>
        /// Queues the upload as an async action. On failure the trimmed file is kept, and the
        /// failure event carries the handler. On success the trimmed copy is deleted, but the
        /// success event is raised only if the handler set a URL.
        /// </summary>
        private void PerformShare(GfycatShareHandlerBase shareHandler)
        {
            m_Actions.RegisterAsyncAction(async () =>
            {
                TriggerShareUploadStarted();
                if (!await shareHandler.Perform())
                {
                    TriggerShareFailed(shareHandler);
                    return;
                }
                DeleteTrimmedVideo(shareHandler.ShareParams);
                if (shareHandler.LastSuccessfulGfycatUrl == null)
                {
                    _logger.LogWarning("Gfycat missing url - maybe retry canceled");
                    return;
                }
                _logger.LogInfo("Successfully performed Gfycat share - {0}", shareHandler.ShareParams.Asset.FullName);
                TriggerShareSucceeded(shareHandler.LastSuccessfulGfycatUrl, shareHandler.ShareParams);
            });
        }

        /// <summary>
        /// Returns the text between the leading '#' and the first '&amp;', or the first '?' if
        /// there is no '&amp;'. For example, '#abc&amp;x=1' gives IndexOf('&amp;') = 4 and
        /// Substring(1, 3) = 'abc'. Returns null when there is no '#' or no separator, and the
        /// caller then passes that null to SetToken.
        /// </summary>
        private string ExtractTokenFromUrlFragment(string urlFragment)
        {
            //http://gfycat.com/#access_token=xxxx&username&expires_in=15552000&token_type=Bearer&state=456

            if (!urlFragment.StartsWith("#"))
            {
                _logger.LogError("failed to perform login (no hash??)");
                return null;
            }

            int accessTokenEndPos = urlFragment.IndexOf('&');
            if (accessTokenEndPos == -1)
            {
                accessTokenEndPos = urlFragment.IndexOf('?');
            }

            if (accessTokenEndPos == -1)
            {
                _logger.LogError("failed to perform login (no token??)");
                return null;
            }

            return urlFragment.Substring(1, accessTokenEndPos - 1);
        }

        #region PostShare

        /// <summary>
        /// Uses the caller's segment, or 0–60000 ms by default. If VideoUtils.TrimVideo returns
        /// null, the original params come back unchanged. Otherwise the new params point at the
        /// trimmed file, with TrimParams cleared and VideoTrimmed set, and keep ApiParams,
        /// GameClassId and Metadata.
        /// </summary>
        private async Task<GfycatShareParams> TrimVideo(GfycatShareParams shareParams)
        {
            VideoCompositionSegment trimParams = new VideoCompositionSegment { startTime = 0, endTime = DefaultMaxVideoLengthInMS };
            if (shareParams.TrimParams != null)
            {
                trimParams = shareParams.TrimParams;
            }

            FileInfo newAsset = await VideoUtils.TrimVideo(shareParams.Asset, trimParams);
            if (newAsset == null)
            {
                return shareParams;
            }

            return new GfycatShareParams(newAsset, shareParams.ApiParams, null, shareParams.GameClassId, true, shareParams.Metadata);
        }

        /// <summary>
        /// Deletes the asset only when it is a trimmed copy, so an original file passed through
        /// untrimmed is never removed. Errors from the delete are logged and swallowed.
        /// </summary>
        private void DeleteTrimmedVideo(GfycatShareParams shareParams)
        {
            if (!shareParams.VideoTrimmed)
            {
                return;
            }

            try
            {
                shareParams.Asset.Delete();
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("", e);
            }
        }

        private void TriggerShareUploadStarted()
        {
            var args = new ShareUploadEventArgs(this, ShareMediaType.Video);
            TriggerShareUploadStarted(args);
        }

        /// <summary>
        /// Besides raising the event, sends a failure analytics counter tagged with the handler's
        /// LastError and LastSubError.
        /// </summary>
        private void TriggerShareFailed(GfycatShareHandlerBase shareHandler)
        {
            var args = new ShareFailedEventArgs(this, ShareMediaType.Video, shareHandler);
            base.TriggerShareFailed(args);

            SendAnalyticsCounter(eIxneviaAnalytics.GfycatShareFailure, shareHandler.ShareParams.GameClassId, new Dictionary<string, string> 
            {
                {"error", shareHandler.LastError.ToString()},
                {"sub_error", shareHandler.LastSubError.ToString()} 
            });
        }

        /// <summary>
        /// Packs the gfy URL, the game class id and the params into a success context, raises the
        /// event, then sends the success counter.
        /// </summary>
        private void TriggerShareSucceeded(Uri uri, GfycatShareParams shareParams)
        {
            var context = new SocialShareSuccessContext<GfycatShareParams>(
                new SocialShareSuccessContextBase.CommonParams()
                {
                    GameClassId = shareParams.GameClassId,
                    Uri = uri
                }, shareParams);
            var args = new ShareSucceededEventArgs(this, ShareMediaType.Video, context);
            TriggerShareSucceeded(args);

            SendAnalyticsCounter(eIxneviaAnalytics.GfycatShareSuccess, shareParams.GameClassId, null);
        }

        #endregion

        #endregion

        #region ISharingServiceDelegate

        /// <summary>
        /// Only Gfycat handlers are retried. Once ReachedMaxRetries is set, the trimmed copy is
        /// deleted and nothing more is queued. Otherwise the same handler, with its params and
        /// trimmed file, is queued again through PerformShare.
        /// </summary>
        protected override void PerformSingleShareRetry(ShareHandlerBase shareHandler)
        {
            GfycatShareHandlerBase handler = shareHandler as GfycatShareHandlerBase;

            if (handler == null)
            {
                _logger.LogError("Failed to cast to GfycatShareHandler");
                return;
            }

            if (handler.ReachedMaxRetries)
            {
                _logger.LogError("Reached max retries with trying to share {0}", handler.ShareParams.Asset.FullName);
                DeleteTrimmedVideo(handler.ShareParams);
                return;
            }

            PerformShare(handler);
        }

        #endregion

        #region Validation

        /// <summary>
        /// Rejects null params, a missing or nonexistent file, and a trim segment that starts after
        /// it ends; equal start and end pass. An over-long title is cut in place rather than
        /// rejected: a 150-character title keeps characters 0–139.
        /// </summary>
        private bool ValidateParams(GfycatShareParams shareParams)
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

            if (shareParams.ApiParams.Title != null && shareParams.ApiParams.Title.Length > kMaxTitleLength)
            {
                _logger.LogWarning("Title longer than {0}, shortening it to {0}", kMaxTitleLength);
                shareParams.ApiParams.Title = shareParams.ApiParams.Title.Substring(0, kMaxTitleLength);
            }

            if (shareParams.TrimParams != null && (shareParams.TrimParams.startTime > shareParams.TrimParams.endTime))
            {
                _logger.LogError("Trim start time after end time");
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Stores the account and credentials and sets the model Connected before raising the
        /// logged-in event. Queued share retries are resumed last, after the connection is
        /// recorded.
        /// </summary>
        public void OnLoggedIn(GfycatUser userInfo)
        {
            ((ASBaseModel)Model).internalSetLoggedInUser(new GfycatAccount(this, userInfo));
            successfullConnection(userInfo.ToString(), null, _gfycatApi.CurrentToken);
            Model.ConnectionStatus = eCSConnectionStatus.Connected;
            TriggerLoggedInState(true);

            PerformShareRetries();
        }

        /// <summary>
        /// A logout reported by the API runs the same local disconnect as Logout.
        /// </summary>
        public void OnLoggedOut()
        {
            doDisconnect();
        }

        /// <summary>
        /// Marks the model as connecting while the API logs in.
        /// </summary>
        public void OnLoggingIn()
        {
            Model.ConnectionStatus = eCSConnectionStatus.Connection;
        }
    }
}
