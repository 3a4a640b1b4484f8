/*
 * Describes one in-game plugin entry: name and channel_id must appear in the JSON, while the path
 * and path64 strings are optional and stay null when omitted.
 */
using Newtonsoft.Json;

namespace IxneVia.Client.BL.ODKAdapters
{
    public class InGamePluginData
    {
        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; set; }

        [JsonProperty("path", Required = Required.Default)]
        public string Path { get; set; }

        [JsonProperty("path64", Required = Required.Default)]
        public string Path64 { get; set; }

        [JsonProperty("channel_id", Required = Required.Always)]
        public uint ChannelId { get; set; }
    }
}
