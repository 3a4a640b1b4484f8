using System;
using System.Linq;
using Ixnevia.Notifications;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Enums.Social;
using Windows.UI.Notifications;
using Xunit;

namespace IxneVia.Tests.Notifications
{
    // Share notifications go out as client toasts; a failure offers a retry, a success a view.
    public class SocialNotificationPosterTests
    {
        private class Service : IShareAccountService
        {
            public ICSModel Model => null;
            public string ServiceName => "RedditService";
            public string PrettyServiceName => "Reddit";
            public eAccountServiceFlags Flags => eAccountServiceFlags.None;
            public eIMServiceFeatures IMServiceFeatures { get; set; }
            public event EventHandler AccountSignedOut { add { } remove { } }
            public void SignOut() { }
            public void SignIn() { }
            public void CheckSync() { }
            public void ShareRetry(object context) { }
            public void ShareSuccessAction(object context) { }
        }

        [Fact]
        public void FailureAndSuccessToastsCarryTheirButtons()
        {
            var poster = new SocialNotificationPoster("poster-test");
            int before = ToastNotificationManager.History.GetHistory("Ixnevia.Client").Count;

            poster.PostShareNotificationStart(new Service(), ShareMediaType.Video);
            poster.PostShareNotificationFail(new Service(), ShareMediaType.Image, "ctx");
            poster.PostShareNotificationSuccess(new Service(), ShareMediaType.Video, "ctx");

            var shown = ToastNotificationManager.History.GetHistory("Ixnevia.Client").Skip(before).Where(t => t.Group == "poster-test").Select(t => t.Content.GetXml()).ToList();
            Assert.Equal(3, shown.Count);
            Assert.Contains("<text>Sharing your video...</text>", shown[0]);
            Assert.DoesNotContain("<action", shown[0]);
            Assert.Contains("<text>Your image could not be shared</text>", shown[1]);
            Assert.Contains("arguments=\"action=retry\"", shown[1]);
            Assert.Contains("arguments=\"action=view\"", shown[2]);
            Assert.Contains("<text>Reddit</text>", shown[2]);
        }
    }
}
