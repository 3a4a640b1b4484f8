/*
 * Deserialized form of the general.json remote file. Properties named in snake_case bind to JSON
 * keys of the same name, while the others map their keys through JsonProperty. Nested sections
 * hold performance monitoring, extension error tracking, external link popup entries and domain
 * filtering lists.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IxneVia.Client.Core.RemoteConfiguration
{
    public class GeneralConfig
    {
        public string isolated_origins { get; set; }
        public string [] disabled_social_services { get; set; }
        public int [] hardware_monitor_games { get; set; }
        [JsonProperty("extension_validation")]
        public string[] ForceExtensionValidation { get; set; } 
        [JsonProperty("extension_validation_w")]
        public string[] ExtensionValidationWhitelist { get; set; }
        public PerformanceMonitor performance { get; set; }
        /// <summary>
        /// The outer dictionary is keyed by integer, with JSON object keys converted to int when
        /// parsed; each value is a string-to-string map.
        /// </summary>
        public Dictionary<int, Dictionary<string,string>> match_tracking { get; set; }
        [JsonProperty("extension_error_tracking")]
        public ExtensionErrorTracking ExtensionErrorTracking { get; set; }

        [JsonProperty("ixnevia_externally_connectable")]
        public string[] IxneviaDomainExternallyConnectable { get; set; }
        [JsonProperty("external_links_popup_whitelist")]
        public ExternalLinkPopup[] ExternalLinkPopups { get; set; }
        [JsonProperty("domain_filtering")]
        public DomainFilteringConfig DomainFilteringConfig { get; set; }
    }

    public class DomainFilteringConfig
    {
        [JsonProperty("parent_white_list")]
        public string[] ParentWhiteList { get; set; }
        [JsonProperty("blackList")]
        public string[] BlackList { get; set; }
        [JsonProperty("block_domains")]
        public string[] BlockDomainsList { get; set; }
    }

    public class PerformanceMonitor
    {
        public int[] hardware_monitor_games { get; set; }

        public bool disable_monitor { get; set; }
        public string[] track_events { get; set; }
    }

    public class ExternalLinkPopup
    {
        public string domain { get; set; }
        public string param { get; set; }
        public string url { get; set; }
    }
}
