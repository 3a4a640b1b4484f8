using System;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Tests.Social;
using Xunit;
using static IxneVia.Tests.BL.SessionQueues;

namespace IxneVia.Tests.Core.UI
{
    /// <summary>
    /// The Google sign-in box (the login window's process view model) follows the session's
    /// Google service, here signing in against a server on this machine.
    /// </summary>
    [Collection("Social web APIs")]
    public class GoogleLoginBoxTests
    {
        [Fact]
        public void TheBoxShowsTheAccountAuthorizedOnceTheServiceHasSignedIn()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var google = LoginSession.Instance.GoogleService;
            string loginUrl = Google.GData.Client.Service.ClientLoginUrl;
            using (var server = new LocalHttpServer(r => Tuple.Create(200, "SID=s1\nAuth=t0k\n")))
            {
                Google.GData.Client.Service.ClientLoginUrl = server.BaseAddress + "/accounts/ClientLogin";
                try
                {
                    var box = OnSync(google.Actions, () => new LoginProcessGoogleViewModel());

                    OnSync(google.Actions, () => google.AuthorizeClientLogin("player@example.com", "secret"));

                    // (Mono's dependency properties run no change callbacks, so the box's state is read, not its event.)
                    Assert.True(WaitFor(() => OnSync(google.Actions, () => box.LoginState) == eViewLoginState.AccountAuthorized));
                }
                finally
                {
                    Google.GData.Client.Service.ClientLoginUrl = loginUrl;
                }
            }
        }
    }
}
