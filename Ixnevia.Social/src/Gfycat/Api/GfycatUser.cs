/*
 * Holds a Gfycat account profile deserialized from the user endpoint, mapping its camelCase JSON
 * fields onto properties through Json.NET attributes.
 */
using Newtonsoft.Json;

namespace Ixnevia.Social.Gfycat.Api
{
    public class GfycatUser
    {
        [JsonProperty(PropertyName = "userid")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }
        [JsonProperty(PropertyName = "emailVerified")]
        public bool EmailVerified { get; set; }
        [JsonProperty(PropertyName = "profileImageUrl")]
        public string Avatar { get; set; }
        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }
        [JsonProperty(PropertyName = "canonicalUsername")]
        public string CanonicalUsername { get; set; }
        /// <summary>
        /// The count fields are ints, so a field missing from the JSON leaves the default 0.
        /// </summary>
        [JsonProperty(PropertyName = "views")]
        public int Views { get; set; }
        [JsonProperty(PropertyName = "followers")]
        public int Followers { get; set; }
        [JsonProperty(PropertyName = "following")]
        public int Following { get; set; }
        [JsonProperty(PropertyName = "publishedGfycats")]
        public int PublishedGfycats { get; set; }
        [JsonProperty(PropertyName = "totalGfycats")]
        public int TotalGfycats { get; set; }
        [JsonProperty(PropertyName = "url")]
        public string ProfilePage { get; set; }

        public override string ToString() 
        {
            return string.Format("@{0}", CanonicalUsername);
        }
    }
}
