/*
 * Maps a Reddit user's JSON to the name and a nested subreddit block that holds the avatar image
 * and the prefixed display name.
 */
using Newtonsoft.Json;

namespace IxneVia.Client.BL.RedditAdapters.Api {
	public class RedditUser {
		[JsonProperty("subreddit")]
		public UserSubreddit Info { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }
	}

	public class UserSubreddit {
		[JsonProperty("icon_img")]
		public string Avatar { get; set; }

		[JsonProperty("display_name_prefixed")]
		public string DisplayName { get; set; }
	}
}
