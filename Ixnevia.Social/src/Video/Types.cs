using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ixnevia.Video.Types
{
    /// <summary>
    /// The video resource sent when an upload is started: its snippet and status parts.
    /// </summary>
    public class Video
    {
        [JsonProperty("snippet")]
        public VideoSnippet Snippet { get; set; }

        [JsonProperty("status")]
        public VideoStatus Status { get; set; }

        public class VideoSnippet
        {
            [JsonProperty("categoryId")]
            public string CategoryId { get; set; }

            [JsonProperty("title")]
            public string Title { get; set; }

            [JsonProperty("description")]
            public string Description { get; set; }

            [JsonProperty("tags", NullValueHandling = NullValueHandling.Ignore)]
            public List<string> Tags { get; set; }
        }

        public class VideoStatus
        {
            [JsonProperty("embeddable")]
            public bool Embeddable { get; set; }

            [JsonProperty("license")]
            public string License { get; set; }

            [JsonProperty("privacyStatus")]
            public string PrivacyStatus { get; set; }
        }
    }
}
