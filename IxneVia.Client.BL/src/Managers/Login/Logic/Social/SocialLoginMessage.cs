/*
 * Shape of a social login payload: the encoded token and an opaque relay object, bound to the JSON
 * keys "token" and "relay".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxneVia.Client.BL.Managers.Login.Logic.Social
{
	public class SocialLoginMessage
	{
		[JsonProperty("token")]
		public string Token { get; set; }

		[JsonProperty("relay")]
		public object Relay { get; set; }
	}
}
