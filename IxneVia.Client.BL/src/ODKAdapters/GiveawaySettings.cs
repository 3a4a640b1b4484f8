/*
 * JSON model of a giveaway: metadata with its start and expiration dates, the window data, and
 * achievement rules keyed by string.
 */
using Newtonsoft.Json;
using IxneVia.BL.Interfaces.Enums.Converters;
using IxneVia.Client.BL.Achievements;
using System;
using System.Collections.Generic;

namespace IxneVia.Client.BL.ODKAdapters
{
    public class GiveawaySettings
    {
        [JsonProperty("meta")]
        public GiveawayMetadata Meta { get; set; }

        [JsonProperty("window")]
        public ExtensionWindowData Window { get; set; }

        [JsonProperty("rules")]
        public Dictionary<string, AchievementRuleData> Rules { get; set; }
    }

    public class GiveawayMetadata
    {
        /// <summary>
        /// Both dates go through DateTimeIsoConverter instead of the default date handling, and
        /// JsonProperty maps the hyphenated JSON names to them.
        /// </summary>
        [JsonProperty("start-date")]
        [JsonConverter(typeof(DateTimeIsoConverter))]
        public DateTime StartDate { get; set; }

        [JsonProperty("expiration-date")]
        [JsonConverter(typeof(DateTimeIsoConverter))]
        public DateTime ExpirationDate { get; set; }
    }
}
