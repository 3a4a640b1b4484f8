namespace Ixnevia.Social.Reddit
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Ixnevia.Notifications;
    using Ixnevia.Social.Common;
    using Ixnevia.Social.Common.Login;
    using Ixnevia.Social.Common.Share;
    using Ixnevia.Social.Reddit.Api;
    using Ixnevia.Social.Reddit.ShareHandlers;
    using Ixnevia.Video;
    using IxneVia.BL.Interfaces.AccountServices;
    using IxneVia.BL.Interfaces.Enums;
    using IxneVia.BL.Interfaces.Enums.Social;
    using IxneVia.BL.Interfaces.EventArgs.Social;
    using IxneVia.BL.Interfaces.Services;
    using IxneVia.BL.Interfaces.Services.Settings;
    using IxneVia.BL.Interfaces.Synchronization;
    using IxneVia.Client.CommonUtils.Logging;
    using IxneVia.Client.CommonUtils.SharedFramework;
    using IxneVia.Client.CommonUtils.Utils;

    /// <summary>
    /// Reddit share service: signs in through the social login, and posts text or links, images
    /// and videos to a subreddit. It is the API's delegate, so login state arrives here.
    /// </summary>
    public class RedditService : ShareServiceBase, IRedditApiDelegate
    {
        // Create an app in the Reddit preferences to receive the client id
        private const string kClientId = "YOUR_REDDIT_CLIENT_ID";

        private static readonly ILogger _logger = LogHelper.GetLogger();
        private readonly RedditApi _redditApi;
        private readonly IVideoService _videoService;
        private readonly IWindowsManagerBL _windowsManager;
        private SocialShareLogin _login;

        public static string GetClientId() => kClientId;

        public RedditService(ISocialSettingsService settingsService, ISynchronizationContext syncContext, IIxneviaServerService serverService,
            IWindowsManagerBL windowsManager, IVideoService videoService, ISocialNotificationPoster notificationPoster)
            : base(settingsService, serverService, notificationPoster)
        {
            _redditApi = new RedditApi(this, serverService);
            _videoService = videoService;
            _windowsManager = windowsManager;
            Flags = eAccountServiceFlags.SupportsShareOnFinish;
            m_Actions = new ActionQueue(syncContext, nameof(RedditService), false);
            m_Actions.ThreadDispatcherUnhandledException += (sender, args) => _logger.LogInfo("Unhandled exception occurred", args.Exception);
            Model = new RedditModel();
        }

        public IRedditApi API => _redditApi;

        public override eSocialNetwork SocialNetwork => eSocialNetwork.Reddit;

        public override bool SupportsShareParamType<T>(T shareType) => shareType is RedditShareParams;

        #region IRedditApiDelegate
        public void OnLoggedIn(RedditUser userInfo)
        {
            successfullConnection(null, null, _redditApi.CurrentToken);
            Model.ConnectionStatus = eCSConnectionStatus.Connected;
            TriggerLoggedInState(true);
            PerformShareRetries();
        }

        public void OnLoggedOut() => doDisconnect();

        public void OnLoggingIn() => Model.ConnectionStatus = eCSConnectionStatus.Connecting;
        #endregion

        public void OnSocialLogin(object sender, string token)
        {
            _redditApi.SetToken(token);
        }

        public override bool Logout()
        {
            doDisconnect();
            return !Model.IsConnected;
        }

        protected override void doConnect(Dictionary<string, string> i_Credentials)
        {
            string token = TokenFromCredentials(i_Credentials);
            if (Model.IsConnected || string.IsNullOrEmpty(token))
            {
                return;
            }
            _redditApi.SetToken(token);
        }

        protected override void doDisconnect()
        {
            ClearTokenLocally();
            _redditApi.Disconnect();
            TriggerLoggedInState(false);
            Model.ConnectionStatus = eCSConnectionStatus.Disconnected;
        }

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
                        if (!task.Result.Success)
                        {
                            _login.OnLoggedIn -= OnSocialLogin;
                            _login.Dispose();
                        }
                    });
                });
            }
            catch (Exception ex)
            {
                _logger.HandleCatch(ex, "unable to perform user signIn");
            }
            return Model.IsConnected;
        }

        protected override void PerformSingleShareRetry(ShareHandlerBase shareHandler)
        {
            var redditShareHandler = shareHandler as RedditShareHandlerBase;
            if (redditShareHandler == null)
            {
                _logger.LogError("Failed to cast to RedditShareHandlerBase");
                return;
            }
            if (redditShareHandler.ReachedMaxRetries)
            {
                _logger.LogError($"Reached max retries with trying to share to {redditShareHandler.ShareParams.Subreddit}");
                redditShareHandler.CleanUpAssets();
                return;
            }
            m_Actions.RegisterAsyncAction(async () => await PerformShare(redditShareHandler));
        }

        /// <summary>
        /// No asset makes a text or link post; an image or a video asset is posted as such.
        /// </summary>
        public override async Task<ShareResult> Share<T>(T shareParams, CancellationToken token)
        {
            if (_isDisabled)
                return new ShareResult(ApiStatus.Create(false, ApiStatus.Error.ServiceDisabled), null);

            var redditParams = shareParams as RedditShareParams;
            if (redditParams == null || string.IsNullOrEmpty(redditParams.Subreddit) || string.IsNullOrEmpty(redditParams.Title))
                return new ShareResult(ApiStatus.Create(false, ApiStatus.Error.InvalidShareParams), null);

            RedditShareHandlerBase share;
            if (redditParams.Asset == null)
            {
                share = new RedditShareHandler(_redditApi, redditParams);
            }
            else if (!redditParams.Asset.Exists)
            {
                return new ShareResult(ApiStatus.Create(false, ApiStatus.Error.InvalidShareParams), null);
            }
            else if (FileUtils.IsVideo(redditParams.Asset))
            {
                share = new RedditShareHandlerVideo(_redditApi, redditParams, _videoService);
            }
            else if (FileUtils.IsImage(redditParams.Asset))
            {
                share = new RedditShareHandlerImage(_redditApi, redditParams);
            }
            else
            {
                return new ShareResult(ApiStatus.Create(false, ApiStatus.Error.UnsupportedFile), null);
            }

            UseIxneviaNotifications = redditParams.UseIxneviaNotifications;
            if (!redditParams.WaitForFinish)
            {
                m_Actions.RegisterAsyncAction(async () => await PerformShare(share));
                return new ShareResult(ApiStatus.Create(true, ApiStatus.Error.Ok), null);
            }

            token.ThrowIfCancellationRequested();
            Action<ShareState, int> onProgress = (s, p) => TriggerShareProgress(share, s, p);
            share.OnProgress += onProgress;
            try
            {
                return await PerformShare(share, token);
            }
            finally
            {
                share.OnProgress -= onProgress;
            }
        }

        private async Task<ShareResult> PerformShare(RedditShareHandlerBase shareHandler, CancellationToken? token = null)
        {
            TriggerShareUploadStarted(new ShareUploadEventArgs(this, shareHandler.MediaType));

            bool succeeded = false;
            try
            {
                succeeded = await shareHandler.Perform(token);
            }
            catch (OperationCanceledException)
            {
                TriggerShareCancelled(new ShareFailedEventArgs(this, shareHandler.MediaType, shareHandler));
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Reddit share failed", ex);
            }
            shareHandler.CleanUpAssets();

            if (!succeeded)
            {
                TriggerShareFailed(new ShareFailedEventArgs(this, shareHandler.MediaType, shareHandler));
                return new ShareResult(ApiStatus.Create(false, shareHandler.LastError), null);
            }

            var context = new SocialShareSuccessContext<RedditShareParams>(new SocialShareSuccessContextBase.CommonParams
            {
                GameClassId = shareHandler.ShareParams.GameClassId,
                Uri = shareHandler.SuccessfulRedditShareUri
            }, shareHandler.ShareParams);
            TriggerShareSucceeded(new ShareSucceededEventArgs(this, shareHandler.MediaType, context));
            return new ShareResult(ApiStatus.Create(true, ApiStatus.Error.Ok), shareHandler.SuccessfulRedditShareUri?.AbsoluteUri);
        }
    }
}
