/*
 * Describes a video's snippet and status as JSON through Newtonsoft attributes, so a serialized
 * Video nests title, description, tags and category under "snippet" and privacy status,
 * embeddability and license under "status".
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace IxneVia.Client.BL.YouTubeAdapters.Api
{
    internal class Video
    {
        [JsonProperty("snippet")]
        public VideoSnippet Snippet { get; set; }

        [JsonProperty("status")]
        public VideoStatus Status { get; set; }


        /// <summary>
        /// A struct, so an unset Snippet is still a value whose strings and tag list are null
        /// rather than a null object.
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

        internal struct VideoStatus
        {
            [JsonProperty("privacyStatus")]
            public string PrivacyStatus { get; set; }

            [JsonProperty("embeddable")]
            public bool Embeddable { get; set; } //embeddable specifies whether the video can be embedded on another website.
            [JsonProperty("license")]
            public string License { get; set; }
        }
    }
}
