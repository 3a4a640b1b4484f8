using System;
using System.Collections.Generic;
using Ixnevia.Notifications.Toast;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.Enums.Social;

namespace Ixnevia.Notifications
{
    /// <summary>
    /// Posts share notifications as client toasts. A failed share's toast offers a retry button
    /// that hands the retry context back to the service; a finished share's toast offers a view
    /// button that hands back the success context.
    /// </summary>
    public class SocialNotificationPoster : ISocialNotificationPoster
    {
        public const string kRetryButtonID = "retry";
        public const string kViewButtonID = "view";

        private readonly string m_AppId;
        private readonly Dictionary<string, Action<string>> m_ButtonHandlers = new Dictionary<string, Action<string>>();

        public SocialNotificationPoster(string appId)
        {
            m_AppId = appId;
            ToastNotifierService.OnToastEvent += OnToastEvent;
        }

        public void PostShareNotificationStart(IShareAccountService sender, ShareMediaType type)
        {
            Post(sender, string.Format("Sharing your {0}...", MediaName(type)), null, null);
        }

        public void PostShareNotificationFail(IShareAccountService sender, ShareMediaType type, object retryContext)
        {
            Post(sender, string.Format("Your {0} could not be shared", MediaName(type)),
                new Button { ID = kRetryButtonID, Text = "Retry" }, () => sender.ShareRetry(retryContext));
        }

        public void PostShareNotificationSuccess(IShareAccountService sender, ShareMediaType type, object shareActionContext)
        {
            Post(sender, string.Format("Your {0} was shared", MediaName(type)),
                new Button { ID = kViewButtonID, Text = "View" }, () => sender.ShareSuccessAction(shareActionContext));
        }

        private void Post(IShareAccountService sender, string text, Button button, Action onButton)
        {
            var args = new ToastNotificationParams
            {
                Texts = new[] { sender.PrettyServiceName ?? sender.ServiceName, text },
                Buttons = button == null ? null : new[] { button }
            };
            string toastId = ToastNotifierService.SafeShowToastNotification(args, m_AppId, true);
            if (toastId == null || onButton == null)
            {
                return;
            }
            lock (m_ButtonHandlers)
            {
                m_ButtonHandlers[toastId] = buttonId =>
                {
                    if (buttonId == button.ID)
                    {
                        onButton();
                    }
                };
            }
        }

        private void OnToastEvent(object sender, ToastEventArgs e)
        {
            Action<string> handler;
            lock (m_ButtonHandlers)
            {
                if (e.AppID != m_AppId || e.ToastID == null || !m_ButtonHandlers.TryGetValue(e.ToastID, out handler))
                {
                    return;
                }
                m_ButtonHandlers.Remove(e.ToastID);
            }
            if (e.EventType == EventType.ButtonClick)
            {
                handler(e.ButtonID);
            }
        }

        private static string MediaName(ShareMediaType type)
        {
            return type == ShareMediaType.Image ? "image" : "video";
        }
    }
}
