using IxneVia.Client.BL;

namespace IxneVia.Client.Core.Managers.FirstRun
{
    /// <summary>
    /// Answers whether this start is the client's first run, as the command line tells it
    /// (CommandLineParser sets LoginSession.CommandLineArgumentFirstRun).
    /// </summary>
    internal static class FirstRunManager
    {
        public static bool IsFirstRun => LoginSession.CommandLineArgumentFirstRun;

        /// <summary>
        /// On the first run the app named on the command line is not launched at start; the
        /// caller records the skip in LoginSession.CommandLineDidSkipLaunchApp.
        /// </summary>
        public static bool ShouldSkipCommandlineAppLaunch(string launchAppId)
        {
            return IsFirstRun && !string.IsNullOrEmpty(launchAppId);
        }
    }
}
