/*
 * Holds process-wide store settings as static members that any code in the assembly can read and
 * overwrite. Nothing here sets the auto-properties, so they start at null, false or zero until
 * they are assigned.
 */
namespace IxneVia.Client.Core.ODKv2.Store
{
    /// <summary>
    /// Global variables used by the Store
    /// </summary>
    internal static class StoreGlobals
    {
        #region Public

        #region Data Members

        public static string StoreArgs { get; set; }
        public static string LaunchOrigin { get; set; }
        public static string StartSection { get; set; }
        public static string StartCategory { get; set; }
        public static string LaunchedWithServerTesting { get; set; }

        public static bool BringToFront { get; set; }

        /// <summary>
        /// Both watchdog values are 0 until set. By their names, the delay is in milliseconds and
        /// the timeout is in seconds.
        /// </summary>
        public static int DockWatchDogDelayMiliSec { get; set; }
        public static int DockWatchDogTimeoutSec { get; set; }
        public static bool TestServerLogging { get; set; }
        #endregion


        #region Constants

        /// <summary>
        /// Only this filename is readonly. Despite the region name, the fields below it are plain
        /// mutable statics with the starting values shown.
        /// </summary>
        public static readonly string k_IxneviaAppFilename = "Ixnevia.exe";

        public static bool ShowDock = false;
        public static bool IsInForeground = false;
        public static bool IsSilent = false;
        public static bool DisableWatchDog = false;
        public static bool BreakRendererOnStartup = false;

        public static int IxneviaRunningTimeForTestingFirstPingInMinutes = 15;
        public static int MaxTimeoutsCount = 5;
        #endregion
        #endregion
    }
}
