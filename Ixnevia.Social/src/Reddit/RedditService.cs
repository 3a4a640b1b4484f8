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
    public class RedditService : SocialLoginShareServiceBase, IRedditApiDelegate
    {
        // Create an app in the Reddit preferences to receive the client id
        private const string kClientId = "YOUR_REDDIT_CLIENT_ID";

        private static readonly ILogger _logger = LogHelper.GetLogger();
        private readonly RedditApi _redditApi;
        private readonly IVideoService _videoService;

        public static string GetClientId() => kClientId;

        public RedditService(ISocialSettingsService settingsService, ISynchronizationContext syncContext, IIxneviaServerService serverService,
            IWindowsManagerBL windowsManager, IVideoService videoService, ISocialNotificationPoster notificationPoster)
            : base(settingsService, serverService, notificationPoster)
        {
            _redditApi = new RedditApi(this, serverService);
            _videoService = videoService;
            Flags = eAccountServiceFlags.SupportsShareOnFinish;
            m_Actions = new ActionQueue(syncContext, nameof(RedditService), false);
            m_Actions.ThreadDispatcherUnhandledException += (sender, args) => _logger.LogInfo("Unhandled exception occurred", args.Exception);
            Model = new RedditModel();
        }

        public IRedditApi API => _redditApi;

        public override eSocialNetwork SocialNetwork => eSocialNetwork.Reddit;

        public override bool SupportsShareParamType<T>(T shareType) => shareType is RedditShareParams;

        public void OnLoggedIn(RedditUser userInfo) => ApiLoggedIn();

        protected override string ApiToken => _redditApi.CurrentToken;

        protected override void SetApiToken(string token) => _redditApi.SetToken(token);

        protected override void DisconnectApi() => _redditApi.Disconnect();

        protected override void PerformSingleShareRetry(ShareHandlerBase shareHandler)
        {
            var redditShareHandler = shareHandler as RedditShareHandlerBase;
            if (redditShareHandler == null)
            {
                _logger.LogError("Failed to cast to RedditShareHandlerBase");
                return;
            }
            RetryShare(redditShareHandler, redditShareHandler.ShareParams, redditShareHandler.CleanUpAssets, () => redditShareHandler.SuccessfulRedditShareUri, "to " + redditShareHandler.ShareParams.Subreddit);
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

            return await QueueOrRunShare(share, redditParams, share.CleanUpAssets, () => share.SuccessfulRedditShareUri, token);
        }
    }
}
