/*
 * Holds a campaign record mapped from camelCase JSON keys by Json.NET. Attributed private setters
 * let deserialization fill most fields, while IsActive folds the Disabled and Revoked flags into
 * one status.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace IxneVia.BL.Interfaces.ODKv2.Campaigns
{
    public class Campaign
    {
        [JsonProperty("id")]
        public string ID
        { get; private set; }

        [JsonProperty("extensionId")]
        public string ExtensionID
        { get; private set; }

        [JsonProperty("games")]
        public IEnumerable<int> Games
        { get; private set; }

        /// <summary>
        /// Nullable, so a missing "revoked" key stays null, which IsActive treats like false.
        /// </summary>
        [JsonProperty("revoked", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool? Revoked
        { get; private set; }

        [JsonProperty("publicToken", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string PublicToken
        { get; private set; }

        [JsonProperty("privateToken", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string PrivateToken
        { get; private set; }

        [JsonProperty("type", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Type
        { get; private set; }

        [JsonProperty("extra")]
        public object Extra
        { get; private set; }

        [JsonProperty("referralUrl", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ReferralUrl
        { get; set; }

        [JsonProperty("reward", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Reward
        { get; set; }

        /// <summary>
        /// Populate sets false when the key is absent on read, matching the initializer for objects
        /// built in code.
        /// </summary>
        [JsonProperty("disabled", DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool Disabled
        { get; set; } = false;

        [JsonProperty("exposed", DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool Exposed
        { get; set; } = false;

        /// <summary>
        /// For example, Disabled false with Revoked null or false gives true, while Disabled true
        /// or Revoked true gives false.
        /// </summary>
        public bool IsActive()
        {
            return (Disabled == false) && ((Revoked == null) || (Revoked == false));
        }
    }
}
