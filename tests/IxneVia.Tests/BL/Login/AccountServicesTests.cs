using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using Xunit;

namespace IxneVia.Tests.BL.Login
{
    /// <summary>The session's account services, found by name, and the auto-login each keeps in the account settings.</summary>
    public class AccountServicesTests
    {
        [Fact]
        public void ServicesAreFoundByName_AndAutoLoginIsKeptPerServiceWithItsUser()
        {
            Assert.True(LoginSession.Instance.Initialize());
            AccountServiceManager services = LoginSession.Instance.AccountServiceManager;
            var twitter = services["TwitterService"];

            Assert.Same(LoginSession.Instance.SteamService, services["SteamService"]);
            Assert.Same(LoginSession.Instance.TeamSpeakService, services["TeamSpeakService"]);
            Assert.Null(services["NoSuchService"]);

            services.SetServiceAutoLogin(twitter, true, "bob");
            Assert.True(AccountServiceManager.ServiceHasAutoLoginInSettings("TwitterService"));
            Assert.Equal("bob", services.GetServiceLoginUser(twitter));
            // Auto-connect takes only the services that can connect by themselves.
            Assert.False(services.IsAutoConnectToService("TwitterService"));

            services.SetServiceAutoLogin(twitter, false);
            Assert.False(AccountServiceManager.ServiceHasAutoLoginInSettings("TwitterService"));
            Assert.Equal("bob", services.GetServiceLoginUser(twitter));
        }
    }
}
