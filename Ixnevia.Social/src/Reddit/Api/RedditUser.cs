/*
 * JSON shape of a Reddit user: the account name plus its profile subreddit, which holds the avatar
 * image and the prefixed display name.
 */
using Newtonsoft.Json;

namespace Ixnevia.Social.Reddit.Api
{
    public class RedditUser
    {
        [JsonProperty("subreddit")]
        public UserSubreddit Info { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Nested "subreddit" object of a Reddit user.
    /// </summary>
    public class UserSubreddit
    {
        [JsonProperty("icon_img")]
        public string Avatar { get; set; }

        [JsonProperty("display_name_prefixed")]
        public string DisplayName { get; set; }
    }
}
