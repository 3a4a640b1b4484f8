using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using Xunit;

namespace IxneVia.Tests.BL.Login
{
    /// <summary>Each IM-helper network keeps the user it signed in with and its auto sign-in.</summary>
    public class IMAccountSettingsTests
    {
        [Fact]
        public void TheSignedInUserAndAutoSignInOfEachIMNetworkAreKept()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var session = LoginSession.Instance;
            foreach (IAccountService service in new IAccountService[] { session.GTalkService, session.FacebookChatService, session.XFireService, session.RaptrChatService, session.YahooMessengerService })
            {
                AccountServiceManager.SetIMServiceAutoLoginTrue(service.ServiceName, "alice@example.com", false);

                Assert.Equal("alice@example.com", AccountServiceManager.GetIMServiceLoginUser(service.ServiceName));
                Assert.True(AccountServiceManager.ServiceHasAutoLoginInSettings(service.ServiceName));
                AccountServiceManager.SetIMServiceAutoLoginFalse(service.ServiceName);
            }
        }
    }
}
