using IxneVia.BL.Interfaces.Enums.Social;
using IxneVia.BL.Interfaces.ODKv2;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ODKv2API
{
    /// <summary>What an app asks to share to a social network: a media file and its details.</summary>
    public class SocialShareParameters
    {
        /// <summary>The app's id of this share, by which it can cancel it.</summary>
        public string id { get; set; }

        /// <summary>A file:// url, an ixnevia://media/ url or a plain path.</summary>
        public string file { get; set; }

        /// <summary>The part of a video to share; null shares all of it.</summary>
        public VideoCompositionSegment trimming { get; set; }

        public int? gameClassId { get; set; }

        public string gameTitle { get; set; }

        public string[] tags { get; set; }

        public object metadata { get; set; }

        public bool? useIxneviaNotifications { get; set; }
    }

    public class SocialShareResult : JSFunctionBaseResult, IShareResultCallback
    {
        [JsonProperty("url", NullValueHandling = NullValueHandling.Ignore)]
        public string Url { get; set; }
    }

    public class SocialShareProgress : JSFunctionBaseResult, IShareProgressCallback
    {
        /// <summary>The app's id of the share.</summary>
        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("state"), JsonConverter(typeof(StringEnumConverter))]
        public ShareState State { get; set; }

        [JsonProperty("progress")]
        public int Progress { get; set; }
    }
}
