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
        public bool MaximizeBrowser { get; set; }

        public int MonitorId { get; set; }

        public bool NewWindow { get; set; }

        /// <summary>Open as an app window (which is always a new window).</summary>
        public bool OpenAsApp { get; set; }

        public ODKSize Size { get; set; }

        public ODKPoint Position { get; set; }

        /// <summary>Parts of the title by which the new browser window is found.</summary>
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
