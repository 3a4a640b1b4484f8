/*
 * Holds a user's profile as read from JSON, with each property bound through a Newtonsoft
 * JsonProperty attribute to the field name given there, such as isDeveloper for Developer.
 */
using Newtonsoft.Json;

namespace Ixnevia.Login.Model
{
    public class UserProfile
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("uuid")]
        public string Uuid { get; set; }

        [JsonProperty("avatar")]
        public string Avatar { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("unverified")]
        public bool Unverified { get; set; }

        [JsonProperty("nickname")]
        public string NickName { get; set; }

        [JsonProperty("isDeveloper")]
        public bool Developer { get; set; }

        [JsonProperty("suspended")]
        public bool Suspended { get; set; }

        [JsonProperty("dontSendMarketingMails")]
        public bool DontSendMarketingMails { get; set; }

        /// <summary>
        /// Scope reuses the token's enum and has a private setter, so code outside the class cannot
        /// assign it and it only takes the value read from the scope field.
        /// </summary>
        [JsonProperty("scope")]
        public IxneviaToken.eScope Scope { get; private set; }

        [JsonProperty("expired")]
        public bool Expired { get; set; }
    }
}
