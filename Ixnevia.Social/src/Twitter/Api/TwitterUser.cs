/*
 * Holds a Twitter account's profile fields under camelCase JSON names; ToString shows the screen
 * name after an @, e.g. "@example".
 */
using Newtonsoft.Json;

namespace Ixnevia.Social.Twitter.Api
{
	public class TwitterUser
	{
		[JsonProperty("id")] public string Id { get; set; }

		[JsonProperty("screenName")] public string ScreenName { get; set; }

		[JsonProperty("name")] public string Name { get; set; }

		[JsonProperty("email")] public string Email { get; set; }

		[JsonProperty("avatar")] public string Avatar { get; set; }

		public override string ToString()
		{
			return $"@{ScreenName}";
		}
	}
}
