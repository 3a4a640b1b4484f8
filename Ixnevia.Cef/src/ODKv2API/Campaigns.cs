using System.Collections.Generic;
using Newtonsoft.Json;

namespace ODKv2API
{
    /// <summary>An offer that one app makes to other apps, as apps send and receive it.</summary>
    public class CrossAppCampaign
    {
        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("action")]
        public string Action { get; set; }

        /// <summary>Unix time in milliseconds.</summary>
        [JsonProperty("expiration")]
        public long Expiration { get; set; }

        [JsonProperty("target_apps_uids")]
        public IEnumerable<string> TargetAppsUIDs { get; set; }

        [JsonProperty("data")]
        public object Data { get; set; }

        [JsonProperty("owner_app_uid")]
        public string OwnerAppUID { get; set; }
    }

    /// <summary>An app's report that it took up another app's offer.</summary>
    public class CrossAppCampaignConversion
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("owner_app_uid")]
        public string OwnerAppUID { get; set; }

        [JsonProperty("origin_app_uid")]
        public string OriginAppUID { get; set; }

        [JsonProperty("data")]
        public object Data { get; set; }

        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }
    }

    public class GetCrossAppAvailableActionsResult : JSFunctionBaseResult
    {
        [JsonProperty("actions", NullValueHandling = NullValueHandling.Ignore)]
        public CrossAppCampaign[] Actions { get; set; }
    }

    public class GetCrossAppConversionsResult : JSFunctionBaseResult
    {
        [JsonProperty("conversions", NullValueHandling = NullValueHandling.Ignore)]
        public CrossAppCampaignConversion[] Conversions { get; set; }
    }
}
