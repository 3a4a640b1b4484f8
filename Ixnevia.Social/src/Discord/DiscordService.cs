namespace Ixnevia.Social.Discord
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Ixnevia.Notifications;
    using Ixnevia.Social.Common;
    using Ixnevia.Social.Common.Login;
    using Ixnevia.Social.Common.Share;
    using Ixnevia.Social.Discord.Api;
    using Ixnevia.Social.Discord.ShareHandlers;
    using Ixnevia.Video;
    using IxneVia.BL.Interfaces.AccountServices;
    using IxneVia.BL.Interfaces.Enums;
    using IxneVia.BL.Interfaces.Enums.Social;
    using IxneVia.BL.Interfaces.EventArgs.Social;
    using IxneVia.BL.Interfaces.Services;
    using IxneVia.BL.Interfaces.Services.Settings;
    using IxneVia.BL.Interfaces.Synchronization;
    using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
    using IxneVia.Client.CommonUtils.Logging;
    using IxneVia.Client.CommonUtils.SharedFramework;
    using IxneVia.Client.CommonUtils.Utils;

    /// <summary>
    /// Discord share service: signs in through the social login and posts images, or the video
    /// page of a video, to a channel. It is the API's delegate, so login state arrives here.
    /// </summary>
    public class DiscordService : SocialLoginShareServiceBase, IDiscordApiDelegate
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();
        private readonly DiscordApi _discordApi;
        private readonly IVideoService _videoService;

        public DiscordService(ISocialSettingsService settingsService, IIxneviaServerService serverService, ISynchronizationContext syncContext,
            IWindowsManagerBL windowsManager, IVideoService videoService, ISocialNotificationPoster notificationPoster)
            : base(settingsService, serverService, notificationPoster)
        {
            _discordApi = new DiscordApi(this);
            _videoService = videoService;
            Flags = eAccountServiceFlags.SupportsShareOnFinish;
            m_Actions = new ActionQueue(syncContext, nameof(DiscordService), false);
            m_Actions.ThreadDispatcherUnhandledException += (sender, args) => _logger.LogInfo("Unhandled exception occurred", args.Exception);
            Model = new DiscordModel();
        }

        public IDiscordApi API => _discordApi;

        public override eSocialNetwork SocialNetwork => eSocialNetwork.Discord;

        public override bool SupportsShareParamType<T>(T shareType) => shareType is DiscordShareParams;

        public void OnLoggedIn(DiscordUser userInfo) => ApiLoggedIn();

        protected override string ApiToken => _discordApi.GetToken();

        protected override void SetApiToken(string token) => _discordApi.SetToken(token);

        protected override void DisconnectApi() => _discordApi.Disconnect();

        protected override void PerformSingleShareRetry(ShareHandlerBase shareHandler)
        {
            var discordShareHandler = shareHandler as DiscordShareHandlerBase;
            if (discordShareHandler == null)
            {
                _logger.LogError("Failed to cast to DiscordShareHandlerBase");
                return;
            }
            RetryShare(discordShareHandler, discordShareHandler.ShareParams, discordShareHandler.CleanUpAssets, () => discordShareHandler.SuccessfulDiscordShareUri, discordShareHandler.ShareParams.AssetName);
        }

        /// <summary>
        /// An image is sent as it is; a video is posted as the link to its video page.
        /// </summary>
        public override async Task<ShareResult> Share<T>(T shareParams, CancellationToken token)
        {
            if (_isDisabled)
                return new ShareResult(ApiStatus.Create(false, ApiStatus.Error.ServiceDisabled), null);

            var discordParams = shareParams as DiscordShareParams;
            if (discordParams == null || string.IsNullOrEmpty(discordParams.ChannelId) || discordParams.Asset == null || !discordParams.Asset.Exists
                || (discordParams.Trimming != null && discordParams.Trimming.startTime > discordParams.Trimming.endTime))
                return new ShareResult(ApiStatus.Create(false, ApiStatus.Error.InvalidShareParams), null);

            // The stored token must still be accepted before any upload work starts.
            var currentUser = await _discordApi.GetUserInfoAsync();
            if (!currentUser.Key.Success)
                return new ShareResult(currentUser.Key, null);

            DiscordShareHandlerBase share;
            if (FileUtils.IsImage(discordParams.Asset))
            {
                share = new DiscordShareHandlerImage(_discordApi, discordParams);
            }
            else if (FileUtils.IsVideo(discordParams.Asset))
            {
                share = new DiscordShareHandlerVideo(_discordApi, discordParams, _videoService);
            }
            else
            {
                return new ShareResult(ApiStatus.Create(false, ApiStatus.Error.UnsupportedFile), null);
            }

            return await QueueOrRunShare(share, discordParams, share.CleanUpAssets, () => share.SuccessfulDiscordShareUri, token);
        }
    }
}
