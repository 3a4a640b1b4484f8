using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixnevia.Notifications;
using Ixnevia.Social.Common.Login;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.EventArgs.Social;
using IxneVia.BL.Interfaces.Services;
using IxneVia.BL.Interfaces.Services.Settings;
using IxneVia.Client.CommonUtils.Logging;

namespace Ixnevia.Social.Common.Share
{
    /// <summary>
    /// A share service that signs in through the social login and keeps its token in its API
    /// (Reddit, Discord): sign-in, connect, disconnect and the run of one share are the same for
    /// each of them.
    /// </summary>
    public abstract class SocialLoginShareServiceBase : ShareServiceBase
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();
        private SocialShareLogin _login;

        protected SocialLoginShareServiceBase(ISocialSettingsService settingsService, IIxneviaServerService serverService, ISocialNotificationPoster notificationPoster)
            : base(settingsService, serverService, notificationPoster)
        {
        }

        protected abstract string ApiToken { get; }

        protected abstract void SetApiToken(string token);

        protected abstract void DisconnectApi();

        /// <summary>
        /// The API signed in: the token is stored before the model turns connected, so the
        /// waiting retries can use it.
        /// </summary>
        protected void ApiLoggedIn()
        {
            successfullConnection(null, null, ApiToken);
            Model.ConnectionStatus = eCSConnectionStatus.Connected;
            TriggerLoggedInState(true);
            PerformShareRetries();
        }

        public void OnLoggedOut() => doDisconnect();

        public void OnLoggingIn() => Model.ConnectionStatus = eCSConnectionStatus.Connecting;

        public void OnSocialLogin(object sender, string token)
        {
            SetApiToken(token);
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
            SetApiToken(token);
        }

        protected override void doDisconnect()
        {
            ClearTokenLocally();
            DisconnectApi();
            TriggerLoggedInState(false);
            Model.ConnectionStatus = eCSConnectionStatus.Disconnected;
        }

        /// <summary>
        /// Starts the social login; the result reflects the state at call time, and the token
        /// arrives later through OnSocialLogin.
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

        /// <summary>
        /// Queues the share, or runs it and waits when the caller asked to wait for the result.
        /// </summary>
        protected async Task<ShareResult> QueueOrRunShare<TParams>(ShareHandlerBase share, TParams shareParams, Action cleanUp, Func<Uri> sharedUri, CancellationToken token)
            where TParams : CommonShareParams
        {
            UseIxneviaNotifications = shareParams.UseIxneviaNotifications;
            if (!shareParams.WaitForFinish)
            {
                m_Actions.RegisterAsyncAction(async () => await RunShare(share, shareParams, cleanUp, sharedUri));
                return new ShareResult(ApiStatus.Create(true, ApiStatus.Error.Ok), null);
            }

            token.ThrowIfCancellationRequested();
            Action<IxneVia.BL.Interfaces.Enums.Social.ShareState, int> onProgress = (s, p) => TriggerShareProgress(share, s, p);
            share.OnProgress += onProgress;
            try
            {
                return await RunShare(share, shareParams, cleanUp, sharedUri, token);
            }
            finally
            {
                share.OnProgress -= onProgress;
            }
        }

        /// <summary>
        /// Queues the share once more, or, once its retries are used up, gives it up and cleans up
        /// its files.
        /// </summary>
        protected void RetryShare<TParams>(ShareHandlerBase share, TParams shareParams, Action cleanUp, Func<Uri> sharedUri, string what)
            where TParams : CommonShareParams
        {
            if (share.ReachedMaxRetries)
            {
                _logger.LogError($"Reached max retries with trying to share {what}");
                cleanUp();
                return;
            }
            m_Actions.RegisterAsyncAction(async () => await RunShare(share, shareParams, cleanUp, sharedUri));
        }

        /// <summary>
        /// Runs one share and reports its start, its failure, or its success with the address of
        /// what was shared.
        /// </summary>
        protected async Task<ShareResult> RunShare<TParams>(ShareHandlerBase share, TParams shareParams, Action cleanUp, Func<Uri> sharedUri, CancellationToken? token = null)
            where TParams : CommonShareParams
        {
            TriggerShareUploadStarted(new ShareUploadEventArgs(this, share.MediaType));

            bool succeeded = false;
            try
            {
                succeeded = await share.Perform(token);
            }
            catch (OperationCanceledException)
            {
                TriggerShareCancelled(new ShareFailedEventArgs(this, share.MediaType, share));
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx(ServiceName + " share failed", ex);
            }
            cleanUp();

            if (!succeeded)
            {
                TriggerShareFailed(new ShareFailedEventArgs(this, share.MediaType, share));
                return new ShareResult(ApiStatus.Create(false, share.LastError), null);
            }

            var uri = sharedUri();
            var context = new SocialShareSuccessContext<TParams>(new SocialShareSuccessContextBase.CommonParams
            {
                GameClassId = shareParams.GameClassId,
                Uri = uri
            }, shareParams);
            TriggerShareSucceeded(new ShareSucceededEventArgs(this, share.MediaType, context));
            return new ShareResult(ApiStatus.Create(true, ApiStatus.Error.Ok), uri?.AbsoluteUri);
        }
    }
}
