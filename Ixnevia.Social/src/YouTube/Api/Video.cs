/*
 * Shapes the JSON body for a YouTube video resource. Its snippet and status parts are nested
 * structs, and JsonProperty maps each property to the API's field name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ixnevia.Social.YouTube.Api
{
    class Video
    {
        [JsonProperty("snippet")]
        public VideoSnippet Snippet { get; set; }
        [JsonProperty("status")]
        public VideoStatus Status { get; set; }
        
        /// <summary>
        /// This is a value type, so reading Snippet from a Video returns a copy. To change a field,
        /// build or modify a VideoSnippet and assign the whole struct back.
        /// </summary>
        internal struct VideoSnippet
        {
            [JsonProperty("title")]
            public string Title { get; set; }
            [JsonProperty("description")]
            public string Description { get; set; }
            [JsonProperty("tags")]
            public List<string> Tags { get; set; }
            [JsonProperty("categoryId")]
            public string CategoryId { get; set; }
        }

        /// <summary>
        /// PrivacyStatus and License are plain strings, and nothing here restricts their values.
        /// </summary>
        internal struct VideoStatus
        {
            [JsonProperty("privacyStatus")]
            public string PrivacyStatus { get; set; }
            [JsonProperty("embeddable")]
            public bool Embeddable { get; set; }
            [JsonProperty("license")]
            public string License { get; set; }
        }
    }
}
