using Newtonsoft.Json;

namespace IxneVia.Client.BL.DiscordAdapters.Api
{
    public class DiscordRole
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// Bitmask of the DiscordPermission kPerm flags.
        /// </summary>
        [JsonProperty("permissions")]
        public uint Permissions { get; set; }
    }
}
