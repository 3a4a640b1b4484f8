using Newtonsoft.Json;

namespace IxneVia.Client.BL.DiscordAdapters.Api
{
    public class DiscordMessage
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("channel_id")]
        public string ChannelId { get; set; }

        /// <summary>
        /// Not mapped from JSON; set by the API layer and used as the success URI of a share.
        /// </summary>
        public string ChannelUrl { get; set; }

        public override string ToString()
        {
            // Throws when Id is null.
            return Id.ToString();
        }
    }
}
