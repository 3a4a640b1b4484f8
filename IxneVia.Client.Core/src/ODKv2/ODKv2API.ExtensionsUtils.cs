/*
 * Extension methods that turn browser lookup results into ODK result objects and ODK open-URL
 * options into BrowserUtils Options. Each result they build has Success set to true. The first
 * options overload fills every field from the ODK options and the given URL. The second only
 * replaces the delay on options already built, so the two can be chained.
 */
using Ionic.Zip;
using IxneVia.Client.CommonUtils.SharedFramework.DefaultBrowser;
using System;
using System.Drawing;
using static IxneVia.Client.CommonUtils.SharedFramework.DefaultBrowser.BrowserUtils;

namespace IxneVia.Client.Core.ODKv2
{
    public static class ExtensionsUtils
    {
        public static ODKv2API.DefaultBrowserInfoResult ToDefaultBrowserResult(this BrowserInfo browser)
        {
            return new ODKv2API.DefaultBrowserInfoResult()
            {
                Success = true,
                browserName = browser.browserName,
                processName = browser.identificationProcessName,
                supportOpenAsApp = browser.supportOpenAsApp
            };
        }

        /// <summary>
        /// A missing window handle is reported as 0.
        /// </summary>
        public static ODKv2API.OpenUrlInBrowserInfoResult ToOpenUrlInBrowserInfoResult(this BrowserInfo browser, IntPtr? windowHandle = null)
        {
            return new ODKv2API.OpenUrlInBrowserInfoResult()
            {
                Success = true,
                browserName = browser.browserName,
                processName = browser.identificationProcessName,
                supportOpenAsApp = browser.supportOpenAsApp,
                windowHandle = windowHandle.HasValue ? windowHandle.Value.ToInt64() : 0
            };
        }

        /// <summary>
        /// Options itself must not be null, since MaximizeBrowser, MonitorId and the window flags
        /// are read from it directly. A missing size or position becomes 0 in each coordinate. A
        /// new window is requested when NewWindow or OpenAsApp is set. The delay starts at
        /// BrowserUtils.BaseBrowserDelayMS, and handles are passed as existing windows for
        /// detection.
        /// </summary>
        public static Options ToBrowserUtilsOptions(this ODKv2API.OpenUrlOptions options, string url, IntPtr[] handles = null)
        {
            return new Options
            {
                Url = url,
                MaximizeBrowser = options.MaximizeBrowser,
                MonitorId = options.MonitorId,
                DelayMS = BaseBrowserDelayMS,
                Size = new Point(options?.Size?.width ?? 0, options?.Size?.height ?? 0),
                Position = new Point(options?.Position?.x ?? 0, options?.Position?.y ?? 0),
                IsNewWindow = options.NewWindow || options.OpenAsApp,
                BrowserWindowDetectionHints = new WindowDetectionHints()
                {
                    TitleHints = options?.DetectionHints,
                    ExistingHandles = handles
                }
            };
        }

        /// <summary>
        /// Sets DelayMS on the given options and returns them, so it can follow the first overload
        /// in one expression.
        /// </summary>
        public static Options ToBrowserUtilsOptions(this Options options, int delayMS)
        {
            options.DelayMS = delayMS;
            return options;
        }
    }
}
