/*
 * Turns a three-part, dot-separated token string into an IxneviaToken. It base64url-decodes the
 * middle segment into a JSON dictionary and copies the claims into read-only properties. Decode is
 * the only way to build an instance: it splits the string, decodes the body through
 * Base64UrlDecode, converts the iat and exp seconds through ParseTime, and passes the scope claim
 * to ParseScope, which sets both Scope and Dev. The instance also acts as an IRenewalToken,
 * exposing the raw string and the seconds left until Expiry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixnevia.Login.Logic;
using IxneVia.Client.CommonUtils.Utils;

namespace IxneVia.Client.BL.Managers.Login
{
    public class IxneviaToken : IRenewalToken
    {
        /// <summary>
        /// Scope starts as SocialLogin in the constructor and changes only when a scope claim's
        /// first entry is logged_in.
        /// </summary>
        public enum eScope
        {
            SocialLogin,
            LoggedIn,
        }

        public string EncodedToken { get; private set; }
        public string Id { get; private set; }
        public string UUID { get; private set; }
        public DateTime IssuedAt { get; private set; }
        public DateTime Expiry { get; private set; }
        public eScope Scope { get; private set; }
        public bool Dev { get; private set; }
        /// <summary>
        /// Within the assembly this can be changed after decoding; Decode sets it first from the
        /// unverified claim, defaulting to false.
        /// </summary>
        public bool Unverified { get; internal set; }
        public bool Suspended { get; private set; }

        /// <summary>
        /// Both sides are UTC, because ParseTime builds Expiry from a UTC epoch.
        /// </summary>
        public bool Expired => DateTime.UtcNow > Expiry;

        public object RelayData { get; set; }

        string IRenewalToken.Token => EncodedToken;
        /// <summary>
        /// Negative remainders are clamped before the unsigned cast, e.g. an expiry 90 seconds in
        /// the past gives -90, which becomes 0 rather than wrapping to a huge value.
        /// </summary>
        uint IRenewalToken.SecondsToExpiry => (uint)Math.Max(0, (int)(Expiry - DateTime.UtcNow).TotalSeconds);

        private const string kScopeSocialLogin = "social-login";
        private const string kScopeLoggedIn = "logged_in";
        private const string kScopeDev = "dev";
        private const string kIssuedAt = "iat";
        private const string kExpiry = "exp";
        private const string kScope = "scope";
        private const string kId = "id";
        private const string kDev = "dev";
        private const string kUnverified = "unverified";
        private const string kSuspended = "suspended";
        private const string kSub = "sub";

        /// <summary>
        /// Only Decode calls this, so every instance carries the raw string it was parsed from.
        /// </summary>
        private IxneviaToken(string encodedToken)
        {
            EncodedToken = encodedToken;
            Scope = eScope.SocialLogin;
        }

        public static IxneviaToken Decode(string encodedToken)
        {
            // A null or empty input fails here with a plain Exception, before any splitting.
            if (string.IsNullOrEmpty(encodedToken))
            {
                throw new Exception("Empty token");
            }
            
            // Each encoded token should be "header.body.signature" where each of these segments is a ASCII string
            var sections = encodedToken.Split('.');
            // Segments are counted, not checked, so "a..c" passes this test while "a.b" or
            // "a.b.c.d" does not.
            if (sections.Length != 3)
            {
                throw new FormatException("String does not contain 3 token parts.");
            }

            var token = new IxneviaToken(encodedToken);

            string header = Encoding.UTF8.GetString(Base64UrlDecode(sections[0]));
            // Only the body segment is read for claims. Indexing with id, iat and exp throws if
            // any is absent; sub, scope, dev, unverified and suspended are optional.
            Dictionary<string, object> body = JsonUtils.Deserialize<Dictionary<string, object>>(Encoding.UTF8.GetString(Base64UrlDecode(sections[1])));
            token.Id = body[kId].ToString();
            token.IssuedAt = ParseTime((long)body[kIssuedAt]);
            token.Expiry = ParseTime((long)body[kExpiry]);

            if (body.ContainsKey(kScope))
            {
                ParseScope(token, body[kScope]);
            }

            if (body.ContainsKey(kSub))
            {
                token.UUID = body[kSub].ToString();
            }

            // The OR keeps a Dev already set by ParseScope, e.g. a scope of logged_in plus dev
            // stays true even without a dev claim.
            token.Dev |= body.ContainsKey(kDev) ? (bool)body[kDev] : false;
            token.Unverified = body.ContainsKey(kUnverified) ? (bool)body[kUnverified] : false;
            token.Suspended = body.ContainsKey(kSuspended) ? (bool)body[kSuspended] : false;

            return token;
        }

        private static void ParseScope(IxneviaToken token, object scope)
        {
            if (scope == null)
            {
                return;
            }
            
            var scopeString = scope.ToString();
            if (string.IsNullOrEmpty(scopeString))
            {
                return;
            }

            // The claim's string form is parsed as a JSON string array, e.g. ["logged_in","dev"]
            // gives LoggedIn with Dev true; a null result is reported as a format error.
            var scopes = JsonUtils.Deserialize<string[]>(scopeString);
            if (scopes == null)
            {
                throw new FormatException("Failed to parse token scope");
            }

            // Only the first entry picks the scope and any other value throws; the remaining
            // entries are checked only for dev.
            switch (scopes[0])
            {
                case kScopeSocialLogin:
                    token.Scope = eScope.SocialLogin;
                    break;
                case kScopeLoggedIn:
                    token.Scope = eScope.LoggedIn;
                    break;
                default:
                    throw new FormatException($"Unsupported token SCOPE received: {scopes[0]}");
            }

            token.Dev = scopes.Contains(kScopeDev);
        }

        private static byte[] Base64UrlDecode(string input)
        {
            var output = input;
            output = output.Replace('-', '+'); // 62nd char of encoding
            output = output.Replace('_', '/'); // 63rd char of encoding
            
            // Padding restores a multiple of four, e.g. a 22-character segment gets "==" to become
            // 24; a remainder of 1 cannot come from valid base64 and is rejected.
            switch (output.Length % 4) // Pad with trailing '='s
            {
                case 0:
                    break; // No pad chars in this case
                case 2:
                    output += "==";
                    break; // Two pad chars
                case 3:
                    output += "=";
                    break; // One pad char
                default:
                    throw new Exception($"Illegal base64url string!");
            }
            
            var converted = Convert.FromBase64String(output); // Standard base64 decoder
            return converted;
        }

        /// <summary>
        /// Converts seconds since the Unix epoch into a UTC DateTime, e.g. 3600 gives one hour past
        /// the epoch.
        /// </summary>
        private static DateTime ParseTime(long seconds)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return epoch.AddSeconds(seconds);
        }
    }
}
