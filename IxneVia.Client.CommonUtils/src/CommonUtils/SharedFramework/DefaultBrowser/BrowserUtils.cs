using System;
using System.Drawing;

namespace IxneVia.Client.CommonUtils.SharedFramework.DefaultBrowser
{
    /// <summary>
    /// How a page is to be opened in the user's browser: where its window goes and how the new
    /// browser window is told apart from those already open.
    /// </summary>
    public static class BrowserUtils
    {
        /// <summary>The wait, in milliseconds, before the new browser window is looked for.</summary>
        public const int BaseBrowserDelayMS = 1000;

        public class Options
        {
            public string Url { get; set; }
            public bool MaximizeBrowser { get; set; }
            public int MonitorId { get; set; }
            public int DelayMS { get; set; }
            public Point Size { get; set; }
            public Point Position { get; set; }
            public bool IsNewWindow { get; set; }
            public WindowDetectionHints BrowserWindowDetectionHints { get; set; }
        }

        public class WindowDetectionHints
        {
            /// <summary>Parts of the new window's title.</summary>
            public string[] TitleHints { get; set; }

            /// <summary>The browser windows open before the page was opened.</summary>
            public IntPtr[] ExistingHandles { get; set; }
        }
    }
}
