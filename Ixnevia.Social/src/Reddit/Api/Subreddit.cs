using Newtonsoft.Json;
using System.Collections.Generic;

namespace Ixnevia.Social.Reddit.Api
{
    /// <summary>
    /// A post flair read from JSON: its id, text, whether only moderators may use it, and its
    /// allowed content kind as a string.
    /// </summary>
    public class Flair
    {
        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("mod_only")]
        public bool ModOnly { get; set; }

        [JsonProperty("allowable_content")]
        public string AllowableContent { get; set; }
    }

    /// <summary>
    /// Wrapper for a JSON object whose "subreddits" array holds the subreddit entries.
    /// </summary>
    public class SubredditContainer
    {
        [JsonProperty("subreddits")]
        public List<Subreddit> Subreddits { get; set; }
    }

    /// <summary>
    /// One subreddit entry: name, subscriber count, icon and the post types it accepts.
    /// </summary>
    public class Subreddit
    {
        /// <summary>
        /// Unsigned, so a negative count in the JSON cannot be read into it.
        /// </summary>
        [JsonProperty("numSubscribers")]
        public uint NumSubscribers { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Derived from Name and has no setter, so it is written when serializing but not read
        /// back. Name "gaming" gives "r/gaming"; a null Name gives "r/".
        /// </summary>
        [JsonProperty("displayName")]
        public string DisplayName { get { return "r/" + Name; } }

        [JsonProperty("allowedPostTypes")]
        public RedditAllowedPostTypes AllowedPostTypes { get; set; }

        [JsonProperty("communityIcon")]
        public string CommunityIcon { get; set; }
    }

    /// <summary>
    /// One flag per post type the subreddit allows. A flag missing from the JSON stays false.
    /// </summary>
    public class RedditAllowedPostTypes
    {
        [JsonProperty("images")]
        public bool Images { get; set; }

        [JsonProperty("text")]
        public bool Text { get; set; }

        [JsonProperty("videos")]
        public bool Videos { get; set; }

        [JsonProperty("links")]
        public bool Links { get; set; }

        [JsonProperty("spoilers")]
        public bool Spoilers { get; set; }
    }
}
