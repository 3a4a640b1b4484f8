using Newtonsoft.Json;

namespace ODKv2API
{
    /// <summary>The user's default web browser, as apps are told.</summary>
    public class DefaultBrowserInfoResult : JSFunctionBaseResult
    {
        public string browserName { get; set; }

        public string processName { get; set; }

        public bool supportOpenAsApp { get; set; }
    }

    /// <summary>The browser a url was opened in, and its window.</summary>
    public class OpenUrlInBrowserInfoResult : DefaultBrowserInfoResult
    {
        public long windowHandle { get; set; }
    }

    /// <summary>How an app asks a url to be opened in the user's browser.</summary>
    public class OpenUrlOptions
    {
        [JsonProperty("maximize")]
        public bool MaximizeBrowser { get; set; }

        [JsonProperty("monitorId")]
        public int MonitorId { get; set; }

        [JsonProperty("newWindow")]
        public bool NewWindow { get; set; }

        /// <summary>Open as an app window (which is always a new window).</summary>
        [JsonProperty("openAsApp")]
        public bool OpenAsApp { get; set; }

        [JsonProperty("size")]
        public ODKSize Size { get; set; }

        [JsonProperty("position")]
        public ODKPoint Position { get; set; }

        /// <summary>Parts of the title by which the new browser window is found.</summary>
        [JsonProperty("detectionHints")]
        public string[] DetectionHints { get; set; }
    }

    public class ODKSize
    {
        public int width { get; set; }

        public int height { get; set; }
    }

    public class ODKPoint
    {
        public int x { get; set; }

        public int y { get; set; }
    }
}
