/*
 * Maps one entry of the channels response "items" array: its id, plus the privacyStatus and
 * isLinked fields of its status object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IxneVia.Client.BL.YouTubeAdapters.Api
{
    public class YouTubeChannel
    {
        [JsonProperty("id")]
        public string Id
        {
            get;
            set;
        }

        public class eStatus
        {
            [JsonProperty("privacyStatus")]
            public Privacy PrivacyStatus { get; set; }

            [JsonProperty("isLinked")]
            public bool Linked { get; set; }
        }

        [JsonProperty("status")]
        public eStatus Status { get; set; }
    }
}
