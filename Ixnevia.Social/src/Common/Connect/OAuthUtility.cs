using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Ixnevia.Social.Twitter.Api;

namespace Ixnevia.Social.Common.Connect
{
    /// <summary>
    /// The two OAuth 1.0a steps of the Twitter sign-in: a request token for the authentication
    /// page, then the access token for the verifier the page returns. Calls go to the Twitter API
    /// address (setting "Tweetinvi.ApiBaseAddress").
    /// </summary>
    public static class OAuthUtility
    {
        private static readonly HttpClient s_Http = new HttpClient();

        public static OAuthTokenResponse GetRequestToken(string consumerKey, string consumerSecret, string callbackAddress)
        {
            return Request("/oauth/request_token", consumerKey, consumerSecret, null, new Dictionary<string, string> { ["oauth_callback"] = callbackAddress });
        }

        public static OAuthTokenResponse GetAccessToken(string consumerKey, string consumerSecret, string requestToken, string verifier)
        {
            return Request("/oauth/access_token", consumerKey, consumerSecret, requestToken, new Dictionary<string, string> { ["oauth_verifier"] = verifier });
        }

        private static OAuthTokenResponse Request(string path, string consumerKey, string consumerSecret, string token, Dictionary<string, string> extra)
        {
            string url = Tweetinvi.TwitterEndpoints.ApiBaseAddress.TrimEnd('/') + path;
            var oauth = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                ["oauth_consumer_key"] = consumerKey,
                ["oauth_nonce"] = Guid.NewGuid().ToString("N"),
                ["oauth_signature_method"] = "HMAC-SHA1",
                ["oauth_timestamp"] = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString(CultureInfo.InvariantCulture),
                ["oauth_version"] = "1.0"
            };
            if (token != null)
            {
                oauth["oauth_token"] = token;
            }
            foreach (var pair in extra)
            {
                oauth[pair.Key] = pair.Value;
            }
            string parameters = string.Join("&", oauth.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
            string baseString = "POST&" + Uri.EscapeDataString(url) + "&" + Uri.EscapeDataString(parameters);
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Uri.EscapeDataString(consumerSecret ?? string.Empty) + "&")))
            {
                oauth["oauth_signature"] = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
            }

            var request = new HttpRequestMessage(HttpMethod.Post, url);
            request.Headers.TryAddWithoutValidation("Authorization",
                "OAuth " + string.Join(", ", oauth.Select(p => Uri.EscapeDataString(p.Key) + "=\"" + Uri.EscapeDataString(p.Value ?? string.Empty) + "\"")));
            var response = s_Http.SendAsync(request).GetAwaiter().GetResult();
            string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
            {
                throw new InvalidOperationException("OAuth request failed (" + (int)response.StatusCode + "): " + body);
            }
            var values = HttpUtility.ParseQueryString(body);
            return new OAuthTokenResponse
            {
                Token = values["oauth_token"],
                TokenSecret = values["oauth_token_secret"],
                UserId = decimal.TryParse(values["user_id"], NumberStyles.Integer, CultureInfo.InvariantCulture, out var userId) ? userId : 0,
                ScreenName = values["screen_name"]
            };
        }
    }
}
