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
    public class DiscordService : ShareServiceBase, IDiscordApiDelegate
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();
        private readonly DiscordApi _discordApi;
        private readonly IVideoService _videoService;
        private readonly IWindowsManagerBL _windowsManager;
        private SocialShareLogin _login;

        public DiscordService(ISocialSettingsService settingsService, IIxneviaServerService serverService, ISynchronizationContext syncContext,
            IWindowsManagerBL windowsManager, IVideoService videoService, ISocialNotificationPoster notificationPoster)
            : base(settingsService, serverService, notificationPoster)
        {
            _discordApi = new DiscordApi(this);
            _videoService = videoService;
            _windowsManager = windowsManager;
            Flags = eAccountServiceFlags.SupportsShareOnFinish;
            m_Actions = new ActionQueue(syncContext, nameof(DiscordService), false);
            m_Actions.ThreadDispatcherUnhandledException += (sender, args) => _logger.LogInfo("Unhandled exception occurred", args.Exception);
            Model = new DiscordModel();
        }

        public IDiscordApi API => _discordApi;

        public override eSocialNetwork SocialNetwork => eSocialNetwork.Discord;

        public override bool SupportsShareParamType<T>(T shareType) => shareType is DiscordShareParams;

        #region IDiscordApiDelegate
        public void OnLoggedIn(DiscordUser userInfo)
        {
            successfullConnection(null, null, _discordApi.GetToken());
            Model.ConnectionStatus = eCSConnectionStatus.Connected;
            TriggerLoggedInState(true);
            PerformShareRetries();
        }

        public void OnLoggedOut() => doDisconnect();

        public void OnLoggingIn() => Model.ConnectionStatus = eCSConnectionStatus.Connecting;
        #endregion

        public void OnSocialLogin(object sender, string token)
        {
            _discordApi.SetToken(token);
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
            _discordApi.SetToken(token);
        }

        protected override void doDisconnect()
        {
            ClearTokenLocally();
            _discordApi.Disconnect();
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
            var discordShareHandler = shareHandler as DiscordShareHandlerBase;
            if (discordShareHandler == null)
            {
                _logger.LogError("Failed to cast to DiscordShareHandlerBase");
                return;
            }
            if (discordShareHandler.ReachedMaxRetries)
            {
                _logger.LogError($"Reached max retries with trying to share {discordShareHandler.ShareParams.AssetName}");
                discordShareHandler.CleanUpAssets();
                return;
            }
            m_Actions.RegisterAsyncAction(async () => await PerformShare(discordShareHandler));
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

            UseIxneviaNotifications = discordParams.UseIxneviaNotifications;
            if (!discordParams.WaitForFinish)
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

        private async Task<ShareResult> PerformShare(DiscordShareHandlerBase shareHandler, CancellationToken? token = null)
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
                _logger.LogErrorEx("Discord share failed", ex);
            }
            shareHandler.CleanUpAssets();

            if (!succeeded)
            {
                TriggerShareFailed(new ShareFailedEventArgs(this, shareHandler.MediaType, shareHandler));
                return new ShareResult(ApiStatus.Create(false, shareHandler.LastError), null);
            }

            var context = new SocialShareSuccessContext<DiscordShareParams>(new SocialShareSuccessContextBase.CommonParams
            {
                GameClassId = shareHandler.ShareParams.GameClassId,
                Uri = shareHandler.SuccessfulDiscordShareUri
            }, shareHandler.ShareParams);
            TriggerShareSucceeded(new ShareSucceededEventArgs(this, shareHandler.MediaType, context));
            return new ShareResult(ApiStatus.Create(true, ApiStatus.Error.Ok), shareHandler.SuccessfulDiscordShareUri?.AbsoluteUri);
        }
    }
}
