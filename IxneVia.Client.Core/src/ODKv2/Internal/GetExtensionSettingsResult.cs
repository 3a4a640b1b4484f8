using IxneVia.Client.BL;
using Newtonsoft.Json;

namespace ODKv2API.Internal
{
    /// <summary>The result of Ixnevia.Internal.Settings.extensions.get: the app's stored settings.</summary>
    public class GetExtensionSettingsResult : JSFunctionBaseResult
    {
        [JsonProperty("settings")]
        public GeneralExtensionSettings Settings { get; set; }
    }
}
