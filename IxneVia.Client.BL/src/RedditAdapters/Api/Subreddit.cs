/*
 * Maps subreddit JSON onto plain objects with Newtonsoft.Json: a container holds a list of
 * subreddits, and each subreddit has a subscriber count, name, icon and a nested set of flags for
 * the post kinds it allows.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IxneVia.Client.BL.RedditAdapters.Api {
    public class SubredditContainer {
        [JsonProperty("subreddits")]
        public List<Subreddit> Subreddits { get; set; }
    }

	public class Subreddit {
		[JsonProperty("numSubscribers")]
		public uint NumSubscribers { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("displayName")]
		public string DisplayName => $"r/{Name}";

		[JsonProperty("allowedPostTypes")]
		public RedditAllowedPostTypes AllowedPostTypes { get; set; }

        [JsonProperty("communityIcon")]
        public string CommunityIcon { get; set; }
	}

	public class RedditAllowedPostTypes {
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
