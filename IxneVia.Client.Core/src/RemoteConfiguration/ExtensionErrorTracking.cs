/*
 * Holds the extension_error_tracking section of the general configuration: the white_list and
 * black_list sets and the enable_all flag, mapped to C# names by JsonProperty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IxneVia.Client.Core.RemoteConfiguration
{
    public class ExtensionErrorTracking
    {
        [JsonProperty("white_list")]
        public HashSet<string> WhiteList { get; set; }
        [JsonProperty("black_list")]
        public HashSet<string> BlackList { get; set; }
        [JsonProperty("enable_all")]
        public bool EnableAll { get; set; }
    }
}
