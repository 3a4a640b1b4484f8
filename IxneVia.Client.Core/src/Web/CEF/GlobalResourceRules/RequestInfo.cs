using Xilium.CefGlue;

namespace IxneVia.Client.Core.Web.CEF.GlobalResourceRules
{
    /// <summary>
    /// One resource request as the global rules see it.
    /// </summary>
    public class RequestInfo
    {
        public CefBrowser Browser { get; set; }
        public CefFrame Frame { get; set; }
        public CefUrlParts FrameUrl { get; set; }
        public CefUrlParts RequestUrl { get; set; }
        public CefRequest Request { get; set; }
        /// <summary>
        /// The requesting app's id, or null outside an app.
        /// </summary>
        public string UID { get; set; }
        public string Window { get; set; }
        public bool IsOWBrowser { get; set; }
        public string AppVersion { get; set; }
    }
}
