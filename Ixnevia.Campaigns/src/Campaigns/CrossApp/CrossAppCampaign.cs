/*
 * Describes one cross-app campaign as Newtonsoft.Json maps it to snake_case JSON keys; the manager
 * stores a list of these and tells them apart by ID and owner app together.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Ixnevia.Campaigns.CrossApp
{
    public class CrossAppCampaign
    {
        [JsonProperty("id", DefaultValueHandling = DefaultValueHandling.Populate)]
        public string ID { get; set; }

        [JsonProperty("action")]
        public string Action { get; set; }

        /// <summary>
        /// Milliseconds since the Unix epoch; the manager divides by 1000 before comparing with the
        /// current UTC time.
        /// </summary>
        [JsonProperty("expiration")]
        public long Expiration { get; set; }

        [JsonProperty("target_apps_uids")]
        public IEnumerable<string> TargetAppsUIDs { get; set; }

        [JsonProperty("data")]
        public object Data { get; set; }

        [JsonProperty("owner_app_uid")]
        public string OwnerAppUID { get; set; }
    }
}
