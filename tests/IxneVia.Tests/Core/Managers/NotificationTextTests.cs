using IxneVia.Client.BL;
using IxneVia.Client.Core.Notifications;
using Xunit;

namespace IxneVia.Tests.Core.Managers
{
    // The text of the client-updated notification.
    public class NotificationTextTests
    {
        [Fact]
        public void UpdateCompleted_NamesTheClient_AndTheVersionWithoutItsBuild()
        {
            LoginSession.Instance.Initialize();

            var notification = new IxneviaUpdateCompletedNotification();
            notification.FormatMessage();

            string name = LoginSession.Instance.SettingsManager.IxneviaConfiguration.ClientNameOneWordName;
            Assert.Equal(name + " has been updated", notification.Title);
            Assert.Equal("New version is " + LoginSession.ShorterCurrentVersion, notification.MessageText);
            Assert.DoesNotContain(LoginSession.CurrentVersion, notification.MessageText);
        }
    }
}
