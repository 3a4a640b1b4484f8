/*
 * Maps the signed-in user's JSON fields name, picture and id to properties, and ToString gives the
 * display name.
 */
namespace IxneVia.Client.BL.YouTubeAdapters.Api
{
    using Newtonsoft.Json;
    using IxneVia.Client.CommonUtils;

    public class YouTubeUser
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("picture")]
        public string Avatar { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; }

        public override string ToString() => Name;
    }
}
