/*
 * Shows Windows toast notifications built from ToastNotificationParams and reports clicks and
 * failures through one static event. ShowToastNotification validates the params and builds XML
 * with the toolkit's ToastContentBuilder. It then writes launch attributes onto that XML and wraps
 * it in a ToastNotification whose Group is the app id and whose Tag is a fresh GUID. The Tag is
 * returned and comes back as ToastID in later events, so callers can match events to toasts. The
 * activation and failure handlers detach themselves from the toast before raising OnToastEvent.
 */
using System;
using System.Linq;
using Ixnevia.Notifications.Toast;
using Windows.Data.Xml.Dom;
using Windows.Foundation;
using Microsoft.Toolkit.Uwp.Notifications;
using Newtonsoft.Json;
using Windows.UI.Notifications;

namespace Ixnevia.Notifications
{
    public static class ToastNotifierService
    {
        /// <summary>
        /// Upper bound on Buttons, enforced by ValidateParams; six buttons fail with the message
        /// "Up to 5 buttons can be used".
        /// </summary>
        private const int kMaxNotificationButtons = 5;
        #region Events
        /// <summary>
        /// The event is static, so every subscriber receives events from every toast shown here;
        /// subscribers tell toasts apart by AppID and ToastID.
        /// </summary>
        public static event EventHandler<ToastEventArgs> OnToastEvent;
        #endregion

        /// <summary>
        /// Throws a plain Exception carrying the validation message; other failures, such as a
        /// malformed image or button Uri, surface as their own exceptions. Validation must run
        /// first because building reads Texts[0] without checks.
        /// </summary>
        public static string ShowToastNotification(ToastNotificationParams args, string appId, bool fromClient)
        {
            string error;
            if (!ValidateParams(args, out error))
                throw new Exception(error);

            var toastContentBuilder = BuildToastContent(args);
            var toastContent = toastContentBuilder.GetXml();
            // The builder is never given the toast-level launch values, so they are set directly
            // on the generated XML.
            ApplyLaunchAttributes(toastContent, args);

            var toast = CreateToastNotification(appId, toastContent);

            // Client toasts all share one notifier id, while app toasts get "ixnevia." plus the
            // app id.
            var toastId = fromClient ? "Ixnevia.Client" : "ixnevia." + appId;

            var toastNotifier = ToastNotificationManager.CreateToastNotifier(toastId);
            toastNotifier.Show(toast);

            return toast.Tag;
        }

        /// <summary>
        /// Catches every exception from validation, building or showing, and returns null instead
        /// of a tag.
        /// </summary>
        public static string SafeShowToastNotification(ToastNotificationParams args, string appId, bool fromClient)
        {
            try
            {
                return ShowToastNotification(args, appId, fromClient);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static ToastNotification CreateToastNotification(string appId, XmlDocument toastContent)
        {
            var toast = new ToastNotification(toastContent);

            // Both values are copied into each ToastEventArgs as AppID and ToastID; the "N" format
            // gives 32 hex digits without hyphens.
            toast.Group = appId;
            toast.Tag = Guid.NewGuid().ToString("N");

            // The Activated and Failed handlers detach all three of these handlers when they fire.
            toast.Activated += ToastMsg_Activated;
            toast.Failed += ToastMsg_Failed;
            toast.Dismissed += ToastMsg_Dismissed;
            return toast;
        }

        private static ToastContentBuilder BuildToastContent(ToastNotificationParams args)
        {
            // The first text is added before the header; any further texts follow in order, up to
            // the three that validation allows.
            var toastContentBuilder = new ToastContentBuilder()
                .AddText(args.Texts[0]);

            if (!string.IsNullOrEmpty(args.Header))
                toastContentBuilder.AddHeader("0", args.Header, new ToastArguments());

            if (args.Texts.Length >= 2)
            {
                toastContentBuilder.AddText(args.Texts[1]);

                if (args.Texts.Length == 3)
                    toastContentBuilder.AddText(args.Texts[2]);
            }

            if (!string.IsNullOrEmpty(args.HeroImage))
                toastContentBuilder.AddHeroImage(new Uri(args.HeroImage));

            if (!string.IsNullOrEmpty(args.InlineImage))
                toastContentBuilder.AddInlineImage(new Uri(args.InlineImage));

            if (args.LogoOverride != null)
                toastContentBuilder.AddAppLogoOverride(new Uri(args.LogoOverride.Url), (ToastGenericAppLogoCrop?)args.LogoOverride.CropType);

            if (!string.IsNullOrEmpty(args.Attribution))
                toastContentBuilder.AddAttributionText(args.Attribution);

            if (args.Buttons != null && (args.Buttons?.Count() ?? 0) > 0)
            {
                foreach (var cur in args.Buttons)
                {
                    var button = new ToastButton().SetContent(cur.Text);
                    // Protocol buttons open their Launch Uri. All other buttons carry an "action"
                    // argument holding the button ID, which RaiseToastActivatedEvent reads back.
                    // For example, activationType "Protocol" with an empty launch falls back to
                    // the action argument.
                    if (string.Equals(cur.ActivationType, "protocol", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(cur.Launch))
                        button.SetProtocolActivation(new Uri(cur.Launch));
                    else
                        button.AddArgument("action", cur.ID);

                    toastContentBuilder.AddButton(button);
                }

            }

            return toastContentBuilder;
        }

        private static void ApplyLaunchAttributes(XmlDocument xmlDoc, ToastNotificationParams args)
        {
            // Returns without changes when neither value is set or when the XML has no toast
            // element; otherwise it sets only the non-empty attributes on the first toast element.
            if (string.IsNullOrEmpty(args.Launch) && string.IsNullOrEmpty(args.ActivationType))
                return;

            var toastNodeList = xmlDoc.GetElementsByTagName("toast");
            if (toastNodeList.Count == 0)
                return;

            var toastElement = toastNodeList.Item(0) as XmlElement;
            if (toastElement == null)
                return;

            if (!string.IsNullOrEmpty(args.Launch))
                toastElement.SetAttribute("launch", args.Launch);
            if (!string.IsNullOrEmpty(args.ActivationType))
                toastElement.SetAttribute("activationType", args.ActivationType);
        }

        #region Toast Notification Events
        static void ToastMsg_Dismissed(ToastNotification sender, ToastDismissedEventArgs args)
        {
        }

        static void ToastMsg_Failed(ToastNotification sender, ToastFailedEventArgs args)
        {
            // Detaches all three handlers so this toast calls back here no more, then reports the
            // failure.
            sender.Activated -= ToastMsg_Activated;
            sender.Failed -= ToastMsg_Failed;
            sender.Dismissed -= ToastMsg_Dismissed;

            RaiseToastErrorEvent(sender, args);
        }

        static void ToastMsg_Activated(ToastNotification sender, object args)
        {
            sender.Activated -= ToastMsg_Activated;
            sender.Failed -= ToastMsg_Failed;
            sender.Dismissed -= ToastMsg_Dismissed;

            // The as cast yields null when args is not a ToastActivatedEventArgs, and a null
            // Arguments value is then handed to ToastArguments.Parse.
            var activatedArgs = args as ToastActivatedEventArgs;
            RaiseToastActivatedEvent(sender, activatedArgs);
        }

        #endregion

        #region --- Events ---

        private static void RaiseToastActivatedEvent(ToastNotification sender, ToastActivatedEventArgs args)
        {
            // With no subscribers, nothing is parsed or raised.
            if (OnToastEvent == null)
                return;

            // Body clicks carry no "action" argument (only the toast's Launch value, if any), so
            // EventType stays at its default, Dismiss, and ButtonID stays null; only button clicks
            // with an "action" argument become ButtonClick.
            var toastArgs = ToastArguments.Parse(args?.Arguments);
            var eventArgs = new ToastEventArgs()
            {
                AppID = sender.Group,
                ToastID = sender.Tag
            };

            // For example, a button argument "action=ok" yields ButtonID "ok" and EventType
            // ButtonClick.
            if (toastArgs.TryGetValue("action", out string buttonId))
            {
                eventArgs.ButtonID = buttonId;
                eventArgs.EventType = EventType.ButtonClick;
            }

            OnToastEvent(sender, eventArgs);
        }

        private static void RaiseToastErrorEvent(ToastNotification sender, ToastFailedEventArgs args)
        {
            if (OnToastEvent == null)
                return;

            // A missing ErrorCode gives a null Error and ErrorCode 0 (Unknown); any other HRESULT
            // is cast as is, so it may match no named ToastEventError member.
            var eventArgs = new ToastEventArgs()
            {
                AppID = sender.Group,
                ToastID = sender.Tag,
                EventType = EventType.Error,
                Error = args.ErrorCode?.Message,
                ErrorCode = (ToastEventError)(args.ErrorCode?.HResult ?? 0)
            };

            OnToastEvent(sender, eventArgs);
        }
        #endregion --- Events ---

        #region Validations

        /// <summary>
        /// Checks run in order and stop at the first failure, whose message goes into error; on
        /// success error stays null.
        /// </summary>
        private static bool ValidateParams(ToastNotificationParams args, out string error)
        {
            error = null;

            if (args == null)
            {
                error = "Parameters missing";
                return false;
            }

            // Accepts one to three texts; for example, four texts fail here even when everything
            // else is valid.
            if (args.Texts == null || args.Texts.Length < 1 || args.Texts.Length > 3)
            {
                error = "Texts parameter must exist and include 1-3 texts";
                return false;
            }

            // Null Buttons skips these checks, and an empty array passes them.
            if (args.Buttons != null)
            {
                // we got buttons
                if (args.Buttons.Length > kMaxNotificationButtons)
                {
                    error = string.Format("Up to {0} buttons can be used", kMaxNotificationButtons);
                    return false;
                }

                // Every button needs a non-empty ID and Text, including protocol buttons, whose ID
                // is not used when building.
                foreach (var curButton in args.Buttons)
                {
                    if (string.IsNullOrEmpty(curButton.ID))
                    {
                        error = "Buttons must contain ID";
                        return false;
                    }

                    if (string.IsNullOrEmpty(curButton.Text))
                    {
                        error = "Buttons must conain text";
                        return false;
                    }
                }
            }
            return true;
        }
        #endregion
    }
}
