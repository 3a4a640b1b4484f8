/*
 * Types for social login results: the JSON message carrying a token and a relay payload, the error
 * codes a login attempt can report, and an ApiStatus result that defaults to success with no error
 * code.
 */
using Newtonsoft.Json;
using IxneVia.Client.CommonUtils.Web;

namespace Ixnevia.Social.Common.Login
{
    public class SocialShareLoginMessage
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("relay")]
        public object Relay { get; set; }
    }
	public enum eSocialLoginError
	{
		AccountsServiceUnresponsive,
		FailedToGetPubSubToken,
		PubSubConnectionFailure,
        FailedToOpenBrowser,
        AlreadyTryingToConnect,
        AlreadyConnected,
        InvalidSocicalNewtork
	}

	public sealed class SocialShareLoginResult : ApiStatus<eSocialLoginError>
	{
		public SocialShareLoginResult(bool success = true, eSocialLoginError? errorCode = null)
		{
			Success = success;
			ErrorCode = errorCode;
		}
    }
}
