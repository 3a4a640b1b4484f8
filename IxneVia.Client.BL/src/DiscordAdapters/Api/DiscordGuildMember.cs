using Newtonsoft.Json;

namespace IxneVia.Client.BL.DiscordAdapters.Api
{
    public class DiscordGuildMember
    {
        /// <summary>
        /// Roles holds role ids as strings, not role objects.
        /// </summary>
        [JsonProperty("user")]
        public DiscordUser User { get; set; }
        [JsonProperty("roles")]
        public string[] Roles { get; set; }
    }
}
