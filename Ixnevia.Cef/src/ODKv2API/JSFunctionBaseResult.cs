using Newtonsoft.Json;

namespace ODKv2API
{
    /// <summary>The result every typed page-script callback receives.</summary>
    public class JSFunctionBaseResult
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
        public string Error { get; set; }
    }
}
