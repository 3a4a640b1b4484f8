using Newtonsoft.Json;

namespace IxneVia.Client.BL.DiscordAdapters.Api
{
    public class DiscordGuild
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("icon")]
        public string Icon { get; set; }
        [JsonProperty("owner_id")]
        public string OwnerId { get; set; }
        [JsonProperty("roles")]
        public DiscordRole[] Roles { get; set; }

        public override string ToString()
        {
            // Example: a guild named "Game" with id 42 shows as "Game (42)".
            return string.Format("{0} ({1})", Name, Id);
        }
    }
}
