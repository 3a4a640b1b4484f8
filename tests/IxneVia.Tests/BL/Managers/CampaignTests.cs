using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers.Campaigns;
using IxneVia.Tests.Social;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>The referral campaigns, kept in step with the campaigns server (a listener on this machine, through the address setting).</summary>
    [Collection("Social web APIs")]
    public class CampaignTests
    {
        private static async Task WithServer(Func<LocalHttpServer.Received, Tuple<int, string>> i_Answer, Func<LocalHttpServer, Task> i_Test)
        {
            using (var server = new LocalHttpServer(i_Answer))
            {
                CampaignServerInterface.BaseAddress = server.BaseAddress;
                try
                {
                    await i_Test(server);
                }
                finally
                {
                    CampaignServerInterface.BaseAddress = null;
                }
            }
        }

        /// <summary>Test helper: a manager of its own campaign name, so nothing is stored for it yet.</summary>
        private static CampaignManager NewCampaigns()
        {
            Assert.True(LoginSession.Instance.Initialize());
            return new CampaignManager("c" + Guid.NewGuid().ToString("N"), LoginSession.Instance.GamesManager, null, null);
        }

        [Fact]
        public async Task AReferralLinkIsAskedOfTheServerOnceThenServedFromTheSyncedReferral()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var campaigns = LoginSession.Instance.CampaignManager;
            string id = "r" + Guid.NewGuid().ToString("N");
            await WithServer(r =>
                r.PathAndQuery == "/status/" ? Tuple.Create(200, "{\"campaigns\":[],\"referrals\":[{\"id\":\"" + id + "\",\"privateToken\":\"priv-" + id + "\"}]}")
                : r.PathAndQuery == "/campaigns/" + id + "/invite" ? Tuple.Create(200, "{\"url\":\"https://invite.example.test/" + id + "\",\"privateToken\":\"priv-" + id + "\",\"publicToken\":\"pub-" + id + "\"}")
                : Tuple.Create(404, ""), async server =>
            {
                campaigns.AddPublicCampaignToken("pub-" + id, true);
                var first = await campaigns.GetReferralUrl(id, null);
                var again = await campaigns.GetReferralUrl(id, null);

                Assert.True(first.Success);
                Assert.Equal("https://invite.example.test/" + id, first.URL);
                Assert.Equal(first.URL, again.URL);
                Assert.Equal("priv-" + id, again.PrivateToken);
                var invite = server.Requests.Single(r => r.PathAndQuery.EndsWith("/invite"));
                Assert.False(string.IsNullOrEmpty((string)JObject.Parse(invite.Body)["extra"]["muid"]));
                var sync = JObject.Parse(server.Requests.Single(r => r.PathAndQuery == "/status/").Body);
                Assert.Contains("pub-" + id, sync["publicTokens"].Values<string>());
                Assert.Contains("priv-" + id, sync["privateTokens"].Values<string>());
            });
        }

        /// <summary>With nothing stored yet a redeem and an invite went no further than the local lookup (it threw).</summary>
        [Fact]
        public async Task WithNothingStoredYet_RedeemAndInviteAskTheServer_AndAFailedSyncCarriesTheServersError()
        {
            var campaigns = NewCampaigns();
            await WithServer(r =>
                r.PathAndQuery == "/campaigns/r1/redeem" ? Tuple.Create(200, "{\"code\":\"CODE-1\"}")
                : r.PathAndQuery == "/campaigns/r1/invite" ? Tuple.Create(200, "{\"url\":\"https://invite.example.test/r1\"}")
                : Tuple.Create(500, "{\"errorDetails\":\"maintenance\"}"), async server =>
            {
                Assert.False(campaigns.SetCampaignExposed("r1").Success);
                Assert.Equal("CODE-1", (await campaigns.GetRedeemCode("r1", "t1", null)).Code);
                Assert.Equal("https://invite.example.test/r1", (await campaigns.GetReferralUrl("r1", null)).URL);

                var sync = await campaigns.GetCampaigns(true);
                Assert.False(sync.Success);
                Assert.Equal("maintenance", sync.Error);
            });
        }

        [Fact]
        public async Task AnInviteTheServerConfirmsWithoutABodyIsAnsweredNotThrown()
        {
            var campaigns = NewCampaigns();
            await WithServer(r => Tuple.Create(r.PathAndQuery == "/campaigns/r1/invite" ? 200 : 500, ""), async server =>
            {
                var referral = await campaigns.GetReferralUrl("r1", null);
                Assert.True(referral.Success);
                Assert.Null(referral.URL);
            });
        }

        /// <summary>The retry waits 10 seconds before the first sync and 20 before the second.</summary>
        [Fact]
        public async Task ASyncWithRetryThatFailsOnceSyncsOnTheRetry()
        {
            Assert.True(LoginSession.Instance.Initialize());
            int asked = 0;
            await WithServer(r => Tuple.Create(Interlocked.Increment(ref asked) == 1 ? 500 : 200, "{\"campaigns\":[]}"), async server =>
            {
                using (var syncer = new CampaignSyncer("c" + Guid.NewGuid().ToString("N")))
                {
                    syncer.SyncWithRetry();
                    for (int i = 0; i < 450 && !syncer.SyncedSinceStartup; i++)
                    {
                        await Task.Delay(100);
                    }

                    Assert.True(syncer.SyncedSinceStartup);
                }
            });
        }

        [Fact]
        public async Task ACampaignTheServerRevokesIsReportedRevokedOnce()
        {
            var campaigns = NewCampaigns();
            int revoked = 0;
            campaigns.CampaignRevoked += c => revoked++;
            string campaign = "{\"id\":\"c1\",\"extensionId\":\"e1\"}";
            await WithServer(r => Tuple.Create(200, "{\"campaigns\":[" + campaign + "]}"), async server =>
            {
                Assert.True((await campaigns.GetCampaigns(true)).Campaigns.Single().IsActive());
                campaign = "{\"id\":\"c1\",\"extensionId\":\"e1\",\"revoked\":true}";
                await campaigns.GetCampaigns(true);
                var last = await campaigns.GetCampaigns(true);

                Assert.Equal(1, revoked);
                Assert.False(last.Campaigns.Single().IsActive());
            });
        }

        [Fact]
        public async Task AParticipationDropsItsTokenAndEntryOnlyOnceTheServerConfirmsIt()
        {
            var campaigns = NewCampaigns();
            campaigns.AddPublicCampaignToken("pub1");
            bool confirm = false;
            await WithServer(r =>
                r.PathAndQuery == "/status/" ? Tuple.Create(200, "{\"campaigns\":[],\"participating\":[{\"id\":\"p1\"}]}")
                : Tuple.Create(confirm ? 200 : 500, ""), async server =>
            {
                await campaigns.GetCampaigns(true);
                Assert.False((await campaigns.SetCampaignParticipationComplete("p1", "pub1", null)).Success);
                Assert.Single((await campaigns.GetCampaigns()).Participating);

                confirm = true;
                Assert.True((await campaigns.SetCampaignParticipationComplete("p1", "pub1", null)).Success);
                Assert.Empty((await campaigns.GetCampaigns()).Participating);
                await campaigns.GetCampaigns(true);
                Assert.Empty(JObject.Parse(server.Requests.Last(r => r.PathAndQuery == "/status/").Body)["publicTokens"]);
            });
        }
    }
}
