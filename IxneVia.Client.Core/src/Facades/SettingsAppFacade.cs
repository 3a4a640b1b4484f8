/*
 * Thin static entry points that open the settings window through ActionOpenSettingsWindow,
 * optionally aimed at a named tab and anchor. Each tab method forwards its fixed tab name to
 * OpenTabByName, which builds the location string. Open instead passes a location and origin UID
 * given by the caller through unchanged.
 */
using Ixnevia.Extensions;
using IxneVia.Client.Core.Actions;

namespace IxneVia.Client.Core.Facades
{
    /// <summary>
    /// Facade class for light calling for the main calling to operations actions
    /// </summary>
    public sealed class SettingsAppFacade
    {
        internal static void Open(LaunchAppParameters.OriginCaller origin, string originUID, string location)
        {
            new ActionOpenSettingsWindow().InvokeManual(origin, originUID, location);
        }

        #region Certain specific tabs
        /// <summary>
        /// Tab names exactly as they appear in the location string sent to the settings action.
        /// </summary>
        private static readonly string kTabGamesOverlay = "games-overlay";
        private static readonly string kTabAbout = "about";
        private static readonly string kTabCapture = "capture";
        private static readonly string kPersonalSupport ="personal";

        /// <summary>
        /// Public origin identifiers for other code to use; no method in this class reads them.
        /// </summary>
        public const string kOriginCallerPermissions = "permissions";
        public const string kOriginCallerDockButtonContextMenu = "dock-btn-menu";
        public const string kOriginCallerCapture = "capture-app";

        public static void OpenGamesOverlayTab(LaunchAppParameters.OriginCaller origin, string anchor = null)
        {
            OpenTabByName(origin, kTabGamesOverlay, anchor);
        }
        public static void OpenAboutTab(LaunchAppParameters.OriginCaller origin, string anchor = null)
        {
            OpenTabByName(origin, kTabAbout, anchor);
        }

        public static void OpenCaptureTab(LaunchAppParameters.OriginCaller origin, string anchor = null)
        {
            OpenTabByName(origin, kTabCapture, anchor);
        }

        /// <summary>
        /// The location is the bare tab name, or the tab and anchor joined by '#':
        /// OpenCaptureTab(origin, "fps") sends "capture#fps". On this path the origin UID is always
        /// null.
        /// </summary>
        private static void OpenTabByName(LaunchAppParameters.OriginCaller origin, string tabName, string anchorName = null)
        {
            new ActionOpenSettingsWindow().InvokeManual(origin, null, anchorName == null ? tabName : $"{tabName}#{anchorName}");
        }

        public static void OpenPersonalTab(LaunchAppParameters.OriginCaller origin)
        {
            OpenTabByName(origin, kPersonalSupport, null);
        }
        #endregion
    }
}
