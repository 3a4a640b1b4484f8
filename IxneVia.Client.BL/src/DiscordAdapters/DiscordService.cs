using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.EventArgs.Social;
using IxneVia.BL.Interfaces.Enums.Social;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.BL.DiscordAdapters.Api;
using IxneVia.Client.BL.DiscordAdapters.ShareHandlers;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.SocialAdapters.Common;
using IxneVia.Client.BL.Utils;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.CommonUtils.Helper;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.BL.SocialAdapters.Common.Share;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxneVia.Client.BL.DiscordAdapters
{
    /// <summary>
    /// Account service for the chat service: signs in through an embedded browser window, stores
    /// the token through the base class settings, and queues share uploads with retries.
    /// </summary>
    public class DiscordService : AccountServiceBase, IDiscordApiDelegate
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();

        ////////////////////////////////////////////////////////////////////////////
        // Private fields
        ////////////////////////////////////////////////////////////////////////////
        private const string kDiscordLoginPageUrl = "https://discordapp.com/login";
        private const string kAboutBlank = "about:blank";
        private const string kUrlParamToken = "token";
        private const string kUrlParamDisconnect = "disconnect";
        private const int kDiscordLoginWindowWidth = 640;
        private const int kDiscordLoginWindowHeight = 660;

        private ISynchronizationContext _syncContext;
        DiscordApi _discordApi;

        /// <summary>
        /// Injected into the login page; polls local storage every 500 ms and, once a non-empty
        /// token appears, navigates to about:blank with the token as a query parameter so the URL
        /// callback can pick it up.
        /// </summary>
        private string contentScriptExtractToken = @"(function() {
          var theLocalStorage = window.localStorage;
          function checkToken() {
            if (typeof theLocalStorage == 'undefined') {
              console.log('no localStorage');
              if ((window.location.pathname != '/login') && 
                  (window.location.pathname != '/register')) { 
                return;
              } else {
                return setTimeout(checkToken, 500);
              }
            }

            let token = theLocalStorage.getItem('token');
            if ((token != null) && (token.length > 0)) {
              window.location = 'about:blank?token=' + token;
            } else {
              setTimeout(checkToken, 500);
            }
          }
          
          checkToken();
        })();";

        /// <summary>
        /// Injected into a hidden login window on sign-out; removes the stored token, then
        /// navigates to about:blank?disconnect so the URL callback only closes the window.
        /// </summary>
        private string contentScriptDeleteToken = @"(function() {
          var theLocalStorage = window.localStorage;
          function tryRemovingToken() {
            if (typeof theLocalStorage != 'undefined') {
              theLocalStorage.removeItem('token');
            }

            window.location = 'about:blank?disconnect';
          }
          
          tryRemovingToken();
        })();";

        ////////////////////////////////////////////////////////////////////////////
        // Public fields
        ////////////////////////////////////////////////////////////////////////////
        public override eSocialNetwork SocialNetwork => eSocialNetwork.Discord;
        public IDiscordApi API => this._discordApi;


        public DiscordService(ISynchronizationContext syncContext)
        {
            _syncContext = syncContext;

            _discordApi = new DiscordApi(this);
            Flags = eAccountServiceFlags.SupportLogin | eAccountServiceFlags.SupportAutoLogin;

            // All window opening and share work runs through this queue; exceptions escaping an
            // action are only logged.
            m_Actions = new ActionQueue(syncContext, "DiscordService", false);
            m_Actions.ThreadDispatcherUnhandledException += delegate (object sender, ActionQueueUnhandledExceptionEventArgs args)
            {
                _logger.LogInfoEx("Unhandled exception occurred", args.Exception);
                return;
            };

            Model = new DiscordModel(this);
        }


        /// <summary>
        /// Only opens the login window; the token arrives later through the URL callback, so the
        /// return value reflects the state before this attempt completes.
        /// </summary>
        public override bool PerformUserLogin()
        {
            try
            {
                var args = new OpenBrowserWindowEventArgs()
                {
                    Url = kDiscordLoginPageUrl,
                    WindowID = eLegacyWindowID.Discord_Auth_Window.ToString(),
                    WindowIsHidden = false,
                    BrowserWindowStateChangedCallback = null,
                    BrowserWindowUrlChangedCallback = browserWindowUrlChangedCallback,
                    ContentScript = contentScriptExtractToken,
                    WindowWidth = kDiscordLoginWindowWidth,
                    WindowHeight = kDiscordLoginWindowHeight,
                };

                m_Actions.RegisterSyncAction(() =>
                {
                    LoginSession.Instance.WindowsManagerBL.OpenAuthWindow(args);
                });
            }
            catch (Exception ex)
            {
                _logger.HandleCatch(ex, "unable to perform user signIn");
            }

            return Model.IsConnected;
        }


        /// <summary>
        /// Returns true when the model reports disconnected right after the local state is cleared.
        /// </summary>
        public bool Logout()
        {
            doDisconnect();
            return !Model.IsConnected;
        }


        ////////////////////////////////////////////////////////////////////////////
        // IDiscordApiDelegate 
        ////////////////////////////////////////////////////////////////////////////
        public void OnLoggedIn(DiscordUser userInfo)
        {
            ((ASBaseModel)Model).internalSetLoggedInUser(new DiscordAccount(this, userInfo));
            // Persists the token through the base class before the status and event change, so
            // listeners see a stored token.
            successfullConnection(userInfo.ToString(), null /* login name*/, this._discordApi.CurrentToken);

            Model.ConnectionStatus = eCSConnectionStatus.Connected;

            this.TriggerLoggedInState(true);

            // Shares that failed earlier are retried only once a login has succeeded.
            PerformShareRetries();
        }

        public void OnLoggedOut()
        {
            doDisconnect();
        }

        public void OnLoggingIn()
        {
            Model.ConnectionStatus = eCSConnectionStatus.ValidatingCredentials;
        }


        /// <summary>
        /// The username is read for its side effect only. An already connected model or an empty
        /// token leaves the API token unchanged.
        /// </summary>
        protected override void doConnect(Dictionary<string, string> i_Credentials)
        {
            var disreocrd_token = TokenFromCredentials(i_Credentials);
            UsernameFromCredentials(i_Credentials);

            if (Model.IsConnected)
            {
                return;
            }

            if (string.IsNullOrEmpty(disreocrd_token))
            {
                return;
            }

            this._discordApi.SetToken(disreocrd_token);
        }

        /// <summary>
        /// Local state is cleared first, so sign-out takes effect even if the hidden browser window
        /// never opens or its script fails.
        /// </summary>
        protected override void doDisconnect()
        {
            ClearTokenLocally();
            this._discordApi.SetToken(string.Empty);

            this.TriggerLoggedInState(false);
            Model.ConnectionStatus = eCSConnectionStatus.Disconnected;

            try
            {
                var args = new OpenBrowserWindowEventArgs()
                {
                    Url = kDiscordLoginPageUrl,
                    WindowID = eLegacyWindowID.Discord_Auth_Window.ToString(),
                    WindowIsHidden = true,
                    BrowserWindowStateChangedCallback = null,
                    BrowserWindowUrlChangedCallback = browserWindowUrlChangedCallback,
                    ContentScript = contentScriptDeleteToken,
                };

                m_Actions.RegisterSyncAction(() =>
                {
                    LoginSession.Instance.WindowsManagerBL.OpenAuthWindow(args);
                });
            }
            catch (Exception ex)
            {
                _logger.HandleCatch(ex, "unable to perform sign out");
            }
        }

        protected override CommonUtils.SharedFramework.SettingsProperty<string> getTokenSettings()
        {
            return SettingsBL.StaticAccounts.Credentials_DiscordEncryptedToken;
        }

        /// <summary>
        /// Only about:blank URLs are produced by the injected scripts; any other navigation inside
        /// the login page is ignored.
        /// </summary>
        private void browserWindowUrlChangedCallback(Uri url)
        {
            if (!url.AbsoluteUri.StartsWith(kAboutBlank))
            {
                return;
            }

            LoginSession.Instance.WindowsManagerBL.CloseAuthWindow(eLegacyWindowID.Discord_Auth_Window.ToString());

            // A sign-out navigation ends with "disconnect" and carries no token.
            if (url.AbsoluteUri.EndsWith(kUrlParamDisconnect))
            {
                return;
            }

            try
            {
                string token = IxneVia.Client.CommonUtils.Helper.HttpUtility.ParseQueryString(url.AbsoluteUri).Get(kUrlParamToken);
                if (string.IsNullOrEmpty(token))
                {
                    return;
                }

                // The token is URL-decoded and then stripped of surrounding quotes before it is
                // passed to the API.
                token = IxneVia.Client.CommonUtils.Helper.HttpUtility.UrlDecode(token);
                token = StringUtils.TrimQuotations(token);

                _discordApi.SetToken(token);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("failed to extract Discord token", ex);
            }
        }

        private void ClearTokenLocally()
        {
            SettingsBL.StaticAccounts.Credentials_DiscordEncryptedToken.Value = string.Empty;
            SettingsBL.StaticAccounts.SaveAsync();
        }


        ////////////////////////////////////////////////////////////////////////////
        // Gallery/Share
        ////////////////////////////////////////////////////////////////////////////
        const long kMaxDiscordImageFileBytes = 8388608; // 8 MB

        /// <summary>
        /// Validation and the user check run before the call returns; the upload itself runs later
        /// on the queue. A success result here means only that the share was queued.
        /// </summary>
        public async Task<ApiStatus> Share(DiscordShareParams shareParams)
        {
            _logger.LogInfo("Discord share request for file: {0}", shareParams.Asset.FullName);

            if (!this.ValidateParams(shareParams))
            {
                return ApiStatus.Create(false, ApiStatus.Error.InvalidShareParams);
            }

            // Checks that the stored token is still accepted before any upload work is queued.
            var currentUser = await _discordApi.GetUserInfoAsync();
            if (!currentUser.Key.Success)
            {
                return currentUser.Key;
            }

            DiscordShareHandlerBase shareHandler = null;
            if (FileUtil.IsImage(shareParams.Asset))
            {
                shareHandler = new DiscordShareHandlerImage(_discordApi, shareParams);
            }
            else if (FileUtil.IsVideo(shareParams.Asset))
            {
                shareHandler = new DiscordShareHandlerVideo(_discordApi, shareParams);
            }
            else
            {
                return ApiStatus.Create(false, ApiStatus.Error.UnsupportedFile);
            }

            this.PerformShare(shareHandler);

            return ApiStatus.Create(true, ApiStatus.Error.Ok);
        }


        const int kMaxShareRetries = 5;

        /// <summary>
        /// Outcomes are reported through events and analytics only. A failed handler keeps its
        /// state, so a retry can resume from where it stopped.
        /// </summary>
        void PerformShare(DiscordShareHandlerBase shareHandler)
        {            
            m_Actions.RegisterAsyncAction(async () =>
            {
                this.TriggerShareUploadStarted(shareHandler.MediaType);

                if (!await shareHandler.Perform())
                {
                    this.TriggerShareFailed(shareHandler);
                    return;
                }

                // Cleanup runs only on success, so a trimmed file stays on disk for retries.
                shareHandler.CleanUpAssets();

                _logger.LogInfo("Successfully performed Discord share - {0}", shareHandler.ShareParams.Asset.FullName);
                this.TriggerShareSucceeded(shareHandler);
            });
        }

        protected override void PerformSingleShareRetry(ShareHandlerBase shareHandler)
        {
            if (shareHandler is DiscordShareHandlerBase discordShareHandler)
            {
                // Once retries run out, the handler's files are cleaned up and no further share is
                // queued.
                if (discordShareHandler.ReachedMaxRetries)
                {
                    _logger.LogError("Reached max retries with trying to share {0}", discordShareHandler.ShareParams.Asset.FullName);
                    discordShareHandler.CleanUpAssets();
                }
                else
                {
                    this.PerformShare(discordShareHandler);
                }
            }
            else
            {
                _logger.LogError("Failed to cast to DiscordShareHandler");
            }
        }

        ////////////////////////////////////////////////////////////////////////////
        // Share Event Triggers 
        ////////////////////////////////////////////////////////////////////////////
        void TriggerShareUploadStarted(ShareMediaType mediaType)
        {
            var args = new ShareUploadEventArgs(this, mediaType);
            this.TriggerShareUploadStarted(args);
        }

        void TriggerShareFailed(DiscordShareHandlerBase shareHandler)
        {
            var args = new ShareFailedEventArgs(this, shareHandler.MediaType, shareHandler);
            this.TriggerShareFailed(args);

            this.SendAnalyticsCounter(eIxneviaAnalytics.DiscordShareFailed, shareHandler.ShareParams.GameClassId, new Dictionary<string, string>()
                {
                    { "error", shareHandler.LastError.ToString() },
                    { "sub_error", shareHandler.LastSubError.ToString() }
                });
        }

        void TriggerShareSucceeded(DiscordShareHandlerBase shareHandler)
        {
            var contextParams = new SocialShareSuccessContextBase.CommonParams()
            {
                GameClassId = shareHandler.ShareParams.GameClassId,
                Uri = shareHandler.SuccessfulDiscordShareUri
            };
            var context = new SocialShareSuccessContext<DiscordShareParams>(contextParams, shareHandler.ShareParams);

            var args = new ShareSucceededEventArgs(this, shareHandler.MediaType, context);
            this.TriggerShareSucceeded(args);
            this.SendAnalyticsCounter(eIxneviaAnalytics.DiscordShareSucceeded, shareHandler.ShareParams.GameClassId, null);
        }

        private bool ValidateParams(DiscordShareParams shareParams)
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

            // Equal start and end times pass this check.
            if (shareParams.Trimming != null && shareParams.Trimming.startTime > shareParams.Trimming.endTime)
            {
                _logger.LogError("Trim start time after end time");
                return false;
            }

            return true;
        }
    }
}
