using System;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL;
using IxneVia.Tests.Social;
using Xunit;
using static IxneVia.Tests.BL.SessionQueues;

namespace IxneVia.Tests.BL.Social
{
    /// <summary>
    /// The session's Google service signs in through the GData client login, pointed at a
    /// server on this machine.
    /// </summary>
    [Collection("Social web APIs")]
    public class GoogleSignInTests
    {
        [Fact]
        public void ClientLogin_RefusedCredentialsAreReported_AndTheAnsweredTokenConnectsTheUser()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var google = LoginSession.Instance.GoogleService;
            string loginUrl = Google.GData.Client.Service.ClientLoginUrl;
            using (var server = new LocalHttpServer(r => r.Body.Contains("Email=player%40example.com") && r.Body.Contains("Passwd=secret")
                ? Tuple.Create(200, "SID=s1\nAuth=t0k\n") : Tuple.Create(403, "Error=BadAuthentication\n")))
            {
                Google.GData.Client.Service.ClientLoginUrl = server.BaseAddress + "/accounts/ClientLogin";
                try
                {
                    eGoogleServiceState state() => OnSync(google.Actions, () => google.GoogleModel.State);

                    OnSync(google.Actions, () => google.AuthorizeClientLogin("player@example.com", "wrong"));
                    Assert.True(WaitFor(() => state() == eGoogleServiceState.InvalidCreditianls));

                    OnSync(google.Actions, () => google.AuthorizeClientLogin("player@example.com", "secret"));
                    Assert.True(WaitFor(() => state() == eGoogleServiceState.ConnectionEstablished));
                    Assert.Equal(eCSConnectionStatus.Connected, OnSync(google.Actions, () => google.Model.ConnectionStatus));
                    Assert.Equal("player@example.com", OnSync(google.Actions, () => google.Model.LoggedInUser.AccountID));
                }
                finally
                {
                    Google.GData.Client.Service.ClientLoginUrl = loginUrl;
                }
            }
        }
    }
}
