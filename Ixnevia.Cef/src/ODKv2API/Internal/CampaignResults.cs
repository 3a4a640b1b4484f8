using System.Collections.Generic;
using IxneVia.BL.Interfaces.ODKv2.Campaigns;
using Newtonsoft.Json;

namespace ODKv2API.Internal
{
    public class GetCampaignsResult : JSFunctionBaseResult
    {
        [JsonProperty("campaigns")]
        public List<Campaign> Campaigns { get; set; }

        [JsonProperty("referrals")]
        public List<Campaign> Referrals { get; set; }

        [JsonProperty("participating")]
        public List<Campaign> Participating { get; set; }
    }

    public class GetReferralUrlResult : JSFunctionBaseResult
    {
        [JsonProperty("url")]
        public string URL { get; set; }

        [JsonProperty("privateToken")]
        public string PrivateToken { get; set; }
    }

    public class RedeemCampaignResult : JSFunctionBaseResult
    {
        [JsonProperty("code")]
        public string Code { get; set; }
    }
}
