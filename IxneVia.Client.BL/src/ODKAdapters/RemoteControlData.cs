/*
 * Maps a remote-control section: a list of commands, each with a required id and an optional
 * description.
 */
using Newtonsoft.Json;

namespace IxneVia.Client.BL.ODKAdapters
{
    public class RemoteCommandData
    {
        /// <summary>
        /// Json.NET throws when a command has no id.
        /// </summary>
        [JsonProperty("id", Required = Required.Always)]
        public string Id { get; set; }
        [JsonProperty("description", Required = Required.Default)]
        public string Description { get; set; }
    }

    public class RemoteControlData
    {
        [JsonProperty("commands")]
        public RemoteCommandData[] Commands { get; set; }
    }
}
