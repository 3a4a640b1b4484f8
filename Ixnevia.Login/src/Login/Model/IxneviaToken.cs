/*
 * Turns a three-part, dot-separated token string into a read-only model. Decode splits the string,
 * base64url-decodes the middle part into a JSON claim dictionary, and copies identity, issue and
 * expiry times, scope and flags into a new instance. ParseScope, ParseTime and Base64UrlDecode
 * each handle one step of that conversion. The instance also exposes its raw string and remaining
 * lifetime through IRenewalToken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxneVia.Client.CommonUtils.Utils;
using Ixnevia.Login.Logic;

namespace Ixnevia.Login.Model
{
    public class IxneviaToken : IRenewalToken
    {
        const string kScopeSocialLogin = @"social-login";
        const string kScopeLoggedIn = @"logged_in";
        const string kScopeDev = @"dev";

        const string kIssuedAt = @"iat";
        const string kExpiry = @"exp";
        const string kScope = @"scope";
        const string kId = @"id";
        const string kDev = @"dev";
        const string kUnverified = @"unverified";
        const string kSuspended = @"suspended";
        const string kSub = @"sub";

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
        public bool Unverified { get; internal set; }
        public bool Suspended { get; private set; }

        /// <summary>
        /// Expiry is built in UTC by ParseTime, so it compares directly with UtcNow; the token
        /// still counts as valid at the exact expiry instant.
        /// </summary>
        public bool Expired => DateTime.UtcNow > Expiry;

        public object RelayData { get; set; }

        string IRenewalToken.Token => EncodedToken;
        /// <summary>
        /// Truncates the remaining seconds to int and clamps negatives to zero, so 90.7 s left
        /// gives 90 and 5 s past expiry gives 0.
        /// </summary>
        uint IRenewalToken.SecondsToExpiry => (uint)Math.Max(0, (int)(Expiry - DateTime.UtcNow).TotalSeconds);

        /// <summary>
        /// Scope starts as SocialLogin, so a token without a usable scope claim keeps that value.
        /// </summary>
        private IxneviaToken(string encodedToken)
        {
            EncodedToken = encodedToken;
            Scope = eScope.SocialLogin;
        }

        public static IxneviaToken Decode(string encodedToken)
        {
            if (string.IsNullOrEmpty(encodedToken))
            {
                throw new Exception(@"Empty token");
            }

            string[] parts = encodedToken.Split('.');
            // A string with two or four parts, for example from a missing or extra dot, is
            // rejected before any decoding.
            if (parts.Length != 3)
            {
                throw new FormatException("String does not contain 3 token parts.");
            }

            var retVal = new IxneviaToken(encodedToken);

            string header = Encoding.UTF8.GetString(Base64UrlDecode(parts[0]));
            // The middle part is read as UTF-8 JSON and becomes a dictionary keyed by claim name.
            var body = JsonUtils.Deserialize<Dictionary<string, object>>(Encoding.UTF8.GetString(Base64UrlDecode(parts[1])));

            // The id, iat and exp claims are required: a missing key throws KeyNotFoundException,
            // and the times are unboxed as long, so any other boxed numeric type throws
            // InvalidCastException.
            retVal.Id = body[kId].ToString();
            retVal.IssuedAt = ParseTime((long)body[kIssuedAt]);
            retVal.Expiry = ParseTime((long)body[kExpiry]);

            if (body.ContainsKey(kScope))
            {
                ParseScope(retVal, body[kScope]);
            }

            if (body.ContainsKey(kSub))
            {
                retVal.UUID = body[kSub].ToString();
            }

            // ParseScope has already set Dev from the scope list, so the OR keeps that result and
            // adds the separate dev claim; reversing the order would let ParseScope overwrite it.
            retVal.Dev |= (body.ContainsKey(kDev) ? (bool)body[kDev] : false);
            // A missing flag defaults to false, and a flag that is present must be a boxed bool.
            retVal.Unverified = (body.ContainsKey(kUnverified) ? (bool)body[kUnverified] : false);
            retVal.Suspended = (body.ContainsKey(kSuspended) ? (bool)body[kSuspended] : false);

            return retVal;
        }

        /// <summary>
        /// A null or empty scope leaves the constructor's default in place.
        /// </summary>
        static void ParseScope(IxneviaToken token, object scope)
        {
            if (scope == null)
            {
                return;
            }

            string scopeStr = scope.ToString();
            if (string.IsNullOrEmpty(scopeStr))
            {
                return;
            }

            // The claim's string form is parsed as a JSON array of strings, for example
            // ["logged_in","dev"], which yields LoggedIn with Dev true.
            string[] parseScope = JsonUtils.Deserialize<string[]>(scopeStr);
            if (parseScope == null)
            {
                throw new FormatException(@"Failed to parse token scope");
            }

            // Only the first entry picks the scope: an empty array throws
            // IndexOutOfRangeException, and an unknown first entry, including dev, throws
            // FormatException.
            switch (parseScope[0])
            {
                case kScopeSocialLogin:
                    token.Scope = eScope.SocialLogin;
                    break;
                case kScopeLoggedIn:
                    token.Scope = eScope.LoggedIn;
                    break;
                default:
                    throw new FormatException($@"Unsupported token SCOPE received: {parseScope[0]}");
            }

            token.Dev = parseScope.Contains(kScopeDev);
        }

        static byte[] Base64UrlDecode(string input)
        {
            string output = input;
            output = output.Replace('-', '+'); // 62nd char of encoding
            output = output.Replace('_', '/'); // 63rd char of encoding

            // A length with remainder 1 cannot come from base64; a 3-character input gains one '='
            // to reach 4.
            switch (output.Length % 4) // Pad with trailing '='s
            {
                case 0:
                    break; // No pad chars in this case
                case 2:
                    output += @"==";
                    break; // Two pad chars
                case 3:
                    output += @"=";
                    break; // One pad char
                default:
                    throw new Exception(@"Illegal base64url string!");
            }

            return Convert.FromBase64String(output); // Standard base64 decoder
        }

        /// <summary>
        /// Claims hold whole seconds since the Unix epoch, so 60 becomes one minute past midnight
        /// UTC on the epoch day.
        /// </summary>
        static DateTime ParseTime(long seconds)
        {
            var dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return dt.AddSeconds(seconds);
        }
    }
}
