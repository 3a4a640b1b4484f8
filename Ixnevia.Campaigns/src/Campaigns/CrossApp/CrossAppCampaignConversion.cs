/*
 * Records one conversion as JSON: the campaign and owner app it belongs to, the app it came from,
 * and when. The manager appends these to a per-owner-app list.
 */
using Newtonsoft.Json;

namespace Ixnevia.Campaigns.CrossApp
{
    public class CrossAppCampaignConversion
    {
        [JsonProperty("campaign_id")]
        public string CampaignID { get; set; }

        [JsonProperty("owner_app_uid")]
        public string OwnerAppUID { get; set; }

        [JsonProperty("action")]
        public string Action { get; set; }

        [JsonProperty("data")]
        public object Data { get; set; }

        /// <summary>
        /// With DefaultValueHandling.Ignore, a null origin is left out of the serialized JSON.
        /// </summary>
        [JsonProperty("origin_app_uid", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string OriginAppUID { get; set; }

        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }
    }
}
