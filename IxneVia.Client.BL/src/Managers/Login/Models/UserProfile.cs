/*
 * JSON model of a user profile, where each property maps to the key in its JsonProperty attribute,
 * for example "isDeveloper" to Developer and "dontSendMarketingMails" to DontSendMarketingMails.
 */
using Newtonsoft.Json;

namespace IxneVia.Client.BL.Managers.Login.Models
{
    public class UserProfile
    {
        [JsonProperty("email")]
        public string Email { get; set; }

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
        /// The setter is private, yet Newtonsoft still fills Scope from "scope" because the
        /// property carries JsonProperty.
        /// </summary>
        [JsonProperty("scope")]
        public IxneviaToken.eScope Scope { get; private set; }

        [JsonProperty("expired")]
        public bool Expired { get; set; }
    }
}
