/*
 * Maps the Google user-profile JSON fields name, picture and id onto Name, Avatar and Id.
 */
using Newtonsoft.Json;
using IxneVia.Client.BL.AccountServices;

namespace IxneVia.Client.BL.YouTubeAdapters.Api
{
    public  class YouTubeUser
    {
        [JsonProperty("name")]
        public string Name
        {
            get;
            set;
        }

        [JsonProperty("picture")]
        public string Avatar { get; set; }

        [JsonProperty("id")]
        public string Id
        {
            get;
            set;
        }
       
        /// <summary>
        /// Returns Name, which is null when the profile omitted it.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
