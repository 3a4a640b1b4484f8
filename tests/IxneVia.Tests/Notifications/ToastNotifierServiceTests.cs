using System;
using System.Linq;
using Ixnevia.Notifications;
using Ixnevia.Notifications.Toast;
using Windows.UI.Notifications;
using Xunit;

namespace IxneVia.Tests.Notifications
{
    // Windows toasts built and shown through ToastNotifierService (the host is the stand-in).
    public class ToastNotifierServiceTests
    {
        [Fact]
        public void AToastIsBuiltFromTheParamsAndShownUnderTheAppsNotifier()
        {
            var args = new ToastNotificationParams
            {
                Header = "Header",
                Texts = new[] { "Title", "Body" },
                Buttons = new[]
                {
                    new Button { ID = "ok", Text = "OK" },
                    new Button { ID = "web", Text = "Open", ActivationType = "protocol", Launch = "https://example.test/" }
                },
                Launch = "launch-arg",
                ActivationType = "foreground"
            };

            string tag = ToastNotifierService.ShowToastNotification(args, "app-1", false);

            var toast = ToastNotificationManager.History.GetHistory("ixnevia.app-1").Single(t => t.Tag == tag);
            Assert.Equal("app-1", toast.Group);
            string xml = toast.Content.GetXml();
            Assert.StartsWith("<toast launch=\"launch-arg\" activationType=\"foreground\">", xml);
            Assert.Contains("<text>Title</text><text>Body</text>", xml);
            Assert.Contains("arguments=\"action=ok\"", xml);
            Assert.Contains("arguments=\"https://example.test/\" activationType=\"protocol\"", xml);

            string clientTag = ToastNotifierService.ShowToastNotification(new ToastNotificationParams { Texts = new[] { "x" } }, "app-1", true);
            Assert.Contains(ToastNotificationManager.History.GetHistory("Ixnevia.Client"), t => t.Tag == clientTag);
        }

        [Fact]
        public void InvalidParamsAreRefusedAndTheSafeCallReturnsNull()
        {
            Assert.Throws<Exception>(() => ToastNotifierService.ShowToastNotification(null, "a", true));
            Assert.Throws<Exception>(() => ToastNotifierService.ShowToastNotification(new ToastNotificationParams { Texts = new string[0] }, "a", true));
            Assert.Throws<Exception>(() => ToastNotifierService.ShowToastNotification(new ToastNotificationParams { Texts = new[] { "1", "2", "3", "4" } }, "a", true));
            var tooManyButtons = Enumerable.Range(0, 6).Select(i => new Button { ID = "b" + i, Text = "t" }).ToArray();
            Assert.Throws<Exception>(() => ToastNotifierService.ShowToastNotification(new ToastNotificationParams { Texts = new[] { "1" }, Buttons = tooManyButtons }, "a", true));
            Assert.Throws<Exception>(() => ToastNotifierService.ShowToastNotification(new ToastNotificationParams { Texts = new[] { "1" }, Buttons = new[] { new Button { Text = "t" } } }, "a", true));
            Assert.Throws<Exception>(() => ToastNotifierService.ShowToastNotification(new ToastNotificationParams { Texts = new[] { "1" }, Buttons = new[] { new Button { ID = "b" } } }, "a", true));

            Assert.Null(ToastNotifierService.SafeShowToastNotification(new ToastNotificationParams { Texts = new[] { "1" }, HeroImage = "not a uri" }, "a", true));
        }
    }
}
