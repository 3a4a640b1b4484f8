/*
 * Holds developer options read from JSON: an auto-refresh switch, a reload delay and a file-name
 * filter string.
 */
using System;
using Newtonsoft.Json;

namespace IxneVia.Client.BL.ODKAdapters
{
    [Serializable]
    public class DeveloperSetting
    {
        private DeveloperSetting()
        {
            // Default values
            ReloadInterval = 1000;
        }

        [JsonProperty("enable_auto_refresh")]
        public bool AutoRefresh { get; set; }
        [JsonProperty("reload_delay")]
        public int ReloadInterval { get; set; }

        [JsonProperty("filter")]
        public string FilterFiles { get; set; }
    }


}
