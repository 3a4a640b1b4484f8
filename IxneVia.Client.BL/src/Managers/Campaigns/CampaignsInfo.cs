/*
 * Model for the campaigns status reply: every campaign, plus the ones the user participates in and
 * the ones reached through referrals.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using IxneVia.BL.Interfaces.ODKv2.Campaigns;

namespace IxneVia.Client.BL.Managers.Campaigns
{
    public class CampaignsInfo
    {
        [JsonProperty("campaigns")]
        public List<Campaign> Campaigns { get; set; }

        /// <summary>
        /// Populate fills in the type default when the key is absent, and for a list that is null.
        /// </summary>
        [JsonProperty("participating", DefaultValueHandling = DefaultValueHandling.Populate)]
        public List<Campaign> Participating { get; set; }

        [JsonProperty("referrals", DefaultValueHandling = DefaultValueHandling.Populate)]
        public List<Campaign> Referrals { get; set; }
    }
}
