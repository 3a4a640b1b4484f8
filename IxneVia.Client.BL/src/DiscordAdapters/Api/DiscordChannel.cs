using Newtonsoft.Json;
using System;

namespace IxneVia.Client.BL.DiscordAdapters.Api
{
    public class DiscordChannel
    {
        /// <summary>
        /// Values are read from the user_post_permission field of the channel JSON.
        /// </summary>
        public enum PostPermission
        {
            None    = 0,
            Text    = 1,
            File    = 2,
        }

        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("type")]
        public int Type { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("parent_id")]
        public string ParentId { get; set; }
        [JsonProperty("permission_overwrites")]
        public DiscordPermission[] Permissions { get; set; }
        [JsonProperty("guild_id")]
        public string GuildId { get; set; }
        [JsonProperty("user_post_permission")]
        public PostPermission UserPostPermission { get; set; }

        /// <summary>
        /// Used as the display text; it may be null when the name is missing.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
