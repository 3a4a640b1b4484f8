/*
 * Base for services that publish media, adding share events and retry handling to ServiceBase. A
 * retry whose handler last failed as Disconnected is queued and a login is started;
 * PerformShareRetries later drains that queue and retries each handler. Other retries run at once
 * through PerformSingleShareRetry. Each Trigger method except cancellation first posts a user
 * notification, when UseIxneviaNotifications is true and a poster exists, and then raises the
 * matching event.
 */
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.EventArgs.Social;
using IxneVia.BL.Interfaces.Services;
using IxneVia.BL.Interfaces.Services.Settings;
using Ixnevia.Notifications;
using Ixnevia.Social.Common.Service;

namespace Ixnevia.Social.Common.Share
{
    public abstract class ShareServiceBase : ServiceBase, IShareAccountService
    {
        public event EventHandler<ShareUploadEventArgs> OnShareUploadStarted;
        public event EventHandler<ShareFailedEventArgs> OnShareFailed;
        public event EventHandler<ShareSucceededEventArgs> OnShareSucceeded;
        public event EventHandler<ShareProgressEventArgs> OnShareProgress;
        public event EventHandler<ShareFailedEventArgs> OnShareCancelled;
        public bool UseIxneviaNotifications { get; set; } = true;

        /// <summary>
        /// Handlers waiting for a successful login; PerformShareRetries locks on this queue.
        /// </summary>
        protected Queue<ShareHandlerBase> _shareRetriesAwaitingLogin = new Queue<ShareHandlerBase>();

        public ShareServiceBase(ISocialSettingsService settingsService, IIxneviaServerService serverService, ISocialNotificationPoster notificationPoster) : base(settingsService, serverService, notificationPoster) {}

        public virtual void ShareRetry(object context)
        {
            ShareHandlerBase uploadContext = context as ShareHandlerBase;
            if (uploadContext == null)
            {
                s_Logger.LogError("Failed to cast context!");
                return;
            }

            if (uploadContext.LastError == ApiStatus.Error.Disconnected)
            {
                // We had an error which returned us as disconnected - don't try to share now - 
                // queue the retry for login instead
                _shareRetriesAwaitingLogin.Enqueue(uploadContext);
                PerformUserLogin();
            }
            else
            {
                // Any other error, including Ok, is retried now without a login.
                PerformSingleShareRetry(uploadContext);
            }
        }

        public abstract bool Logout();

        public abstract bool SupportsShareParamType<T>(T shareType) where T : CommonShareParams;

        public abstract Task<ShareResult> Share<T>(T shareParams, CancellationToken token) where T : CommonShareParams;

        protected void PerformShareRetries()
        {
            ShareHandlerBase[] retriesToPerform = null;
            // The queue is copied and cleared inside the lock, and the retries run outside it, so
            // the lock is not held while retrying. Anything enqueued during the retries waits for
            // the next call. For example, three queued handlers are retried in queue order and the
            // queue is left empty.
            lock (_shareRetriesAwaitingLogin)
            {
                if (_shareRetriesAwaitingLogin.Count <= 0)
                {
                    return;
                }

                retriesToPerform = new ShareHandlerBase[_shareRetriesAwaitingLogin.Count];
                _shareRetriesAwaitingLogin.CopyTo(retriesToPerform, 0);
                _shareRetriesAwaitingLogin.Clear();
            }

            foreach (var retryUploadContext in retriesToPerform)
            {
                PerformSingleShareRetry(retryUploadContext);
            }
        }

        protected void ClearTokenLocally()
        {
            // Overwrites the stored token with an empty string, which LoadCredentials then returns
            // as an empty Token without decrypting.
            _settingsService.SetEncryptedAccessToken(this, string.Empty);
        }

        protected void TriggerShareProgress(ShareHandlerBase shareHandler, IxneVia.BL.Interfaces.Enums.Social.ShareState state, int progress)
        {
            // The media type comes from the handler, which is also passed along in the event args.
            ShareProgressEventArgs args = new ShareProgressEventArgs(this, shareHandler.MediaType, shareHandler, state, progress);
            OnShareProgress?.Invoke(this, args);
        }

        protected void TriggerShareCancelled(ShareFailedEventArgs args)
        {
            // Unlike the success, failure and start triggers, this one posts no notification.
            OnShareCancelled?.Invoke(this, args);
        }

        protected void TriggerShareSucceeded(ShareSucceededEventArgs args)
        {
            if (UseIxneviaNotifications)
            {
                _notificationPoster?.PostShareNotificationSuccess(this, args.MediaType, args.ShareActionContext);
            }
            OnShareSucceeded?.Invoke(this, args);
        }

        protected void TriggerShareFailed(ShareFailedEventArgs args)
        {
            if (UseIxneviaNotifications)
            {
                // Passes the args' retry context along to the poster.
                _notificationPoster?.PostShareNotificationFail(this, args.MediaType, args.RetryContext);
            }
            OnShareFailed?.Invoke(this, args);
        }

        protected void TriggerShareUploadStarted(ShareUploadEventArgs args)
        {
            if (UseIxneviaNotifications)
            {
                _notificationPoster?.PostShareNotificationStart(this, args.MediaType);
            }
            OnShareUploadStarted?.Invoke(this, args);
        }
    }
}
