using System.Linq;
using IxneVia.Client.API;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>The promotions the client keeps between the server's answers, and which messages it shows.</summary>
    public class PromotionsCacheTests
    {
        public PromotionsCacheTests()
        {
            Assert.True(LoginSession.Instance.Initialize());
        }

        private static PromotionsMessageData Message(string i_Id, string i_Group)
        {
            return new PromotionsMessageData { MessageId = i_Id, GroupMessageId = i_Group, PassesFilter = true };
        }

        [Fact]
        public void CampaignsAndMessagesAreMergedAndASeenMessageIsNotShownAgain()
        {
            var cache = new PromotionsCachingManager();
            cache.UpdateCampaigns(new[]
            {
                new PromotionsCampaignData { CampaignId = "spring", Version = "1", PassesFilter = true },
                new PromotionsCampaignData { CampaignId = "old", Version = "3", PassesFilter = true },
            }, new string[0]);
            cache.UpdateMessages("spring", new[] { Message("m1", "g1"), Message("m2", "g2") }, new string[0]);

            // The next answer closes "old" and replaces the message of group g1; g2 is neither
            // sent again nor kept, so it goes.
            cache.UpdateCampaigns(new[]
            {
                new PromotionsCampaignData { CampaignId = "spring", Version = "2", PassesFilter = true },
                new PromotionsCampaignData { CampaignId = "old", CampaignStatus = ePromotionsCampaignStatus.Closed },
            }, new string[0]);
            cache.UpdateMessages("spring", new[] { Message("m1b", "g1") }, new string[0]);

            cache.GetCampaignIdsAndVersions(out string[] ids, out string[] versions);
            Assert.Equal(new[] { "spring" }, ids);
            Assert.Equal(new[] { "2" }, versions);
            Assert.Equal(new[] { "m1b" }, cache.GetMessages().Select(p => p.B.MessageId));

            cache.MarkMessageAsSeen("m1b");
            Assert.Empty(cache.GetMessages());
        }
    }
}
