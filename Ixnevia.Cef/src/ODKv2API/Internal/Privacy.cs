using Newtonsoft.Json;

namespace ODKv2API.Internal
{
    /// <summary>The user's privacy choices, one flag a kind of data use.</summary>
    public class PrivacyFlags
    {
        [JsonProperty("essential")]
        public bool Essential { get; set; }

        [JsonProperty("usage")]
        public bool Usage { get; set; }

        [JsonProperty("performance")]
        public bool Performance { get; set; }

        [JsonProperty("amazonPublisher")]
        public bool AmazonPublisher { get; set; }

        [JsonProperty("uspv1")]
        public bool USPV1 { get; set; }
    }

    public class GetPrivacyResult : JSFunctionBaseResult
    {
        [JsonProperty("flags")]
        public PrivacyFlags Flags { get; set; }
    }
}
