/*
 * Result of an OAuth access-token exchange: the token and its secret, plus the numeric user id,
 * screen name and verification string.
 */
using System;

namespace Ixnevia.Social.Twitter.Api
{
    [Serializable]
    public class OAuthTokenResponse
    {
        public string Token { get; set; }
        public string TokenSecret { get; set; }
        public Decimal UserId { get; set; }
        public string ScreenName { get; set; }
        public string VerificationString { get; set; }
    }
}
