using System;
using System.Linq;
using Ixnevia.Social.Common;
using Ixnevia.Social.Common.Service;
using IxneVia.Client.BL;
using IxneVia.Tests.BL;
using Xunit;

namespace IxneVia.Tests.Social
{
    /// <summary>A social sign-in asks the accounts server at the address the setting Ixnevia.Social.BaseAddress names.</summary>
    [Collection("Social web APIs")]
    public class SocialSignInAddressTests
    {
        [Fact]
        public void YouTubeSignInAsksForItsLoginTokenAtTheSetAddress()
        {
            Assert.True(LoginSession.Instance.Initialize());
            using (var server = new LocalHttpServer(r => Tuple.Create(404, "")))
            {
                RestApiRequest.BaseAddress = server.BaseAddress;
                try
                {
                    ((ServiceBase)LoginSession.Instance.AccountServiceManager["YouTubeService"]).PerformUserLogin();

                    Assert.True(SessionQueues.WaitFor(() => server.Requests.Any(r => r.Method == "GET" && r.PathAndQuery == "/subscribe/social-login")));
                }
                finally
                {
                    RestApiRequest.BaseAddress = null;
                }
            }
        }
    }
}
