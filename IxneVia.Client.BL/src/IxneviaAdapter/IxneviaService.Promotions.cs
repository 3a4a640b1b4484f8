using IxneVia.Client.API;

namespace IxneVia.Client.BL.IxneviaAdapter
{
    /// <summary>
    /// The promotions calls of the web service (promotions/...), made on the caller's thread for
    /// the promotions manager's sync: which cached campaigns changed, the campaigns the user
    /// qualifies for, and a campaign's messages. A call the service does not answer gives none.
    /// </summary>
    public partial class IxneviaService
    {
        /// <summary>The ids, among the given campaigns at the given versions, whose campaign changed.</summary>
        public string[] QueryChangedCampaignsBlocking(string[] i_CampaignIds, string[] i_CampaignVersions)
        {
            return sendToServer<string[]>("/promotions/changed", new { user = IxneviaUserName, ids = i_CampaignIds, versions = i_CampaignVersions }) ?? new string[0];
        }

        /// <summary>The campaigns for the user, leaving out the given ones; genres are "genre:minutes" pairs.</summary>
        public PromotionsCampaignData[] QueryCampaignsBlocking(string[] i_CampaignsToIgnore, string i_GenresCount)
        {
            PromotionsCampaignsResult result = sendToServer<PromotionsCampaignsResult>("/promotions/campaigns", new { user = IxneviaUserName, version = LoginSession.CurrentVersion, ignore = i_CampaignsToIgnore, genres = i_GenresCount });
            return result?.Campaigns ?? new PromotionsCampaignData[0];
        }

        /// <summary>The campaign's messages for the user, leaving out the given message groups.</summary>
        public PromotionsMessageData[] QueryMessagesBlocking(string i_CampaignId, string[] i_MessagesToIgnore, string i_GenresCount)
        {
            PromotionsMessagesResult result = sendToServer<PromotionsMessagesResult>("/promotions/messages", new { user = IxneviaUserName, campaign = i_CampaignId, ignore = i_MessagesToIgnore, genres = i_GenresCount });
            return result?.Messages ?? new PromotionsMessageData[0];
        }
    }
}
