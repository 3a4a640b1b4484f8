/*
 * Enumerates why the client shuts down, from user exits and restarts to upgrades, Windows shutdown
 * and forced termination.
 */
namespace IxneVia.Client.BL
{
    public enum ShutdownReason
    {
        UserTray = 0,
        UserStore,
        UnsupportedOS,
        ExitIxneviaOnAppClose,
        ExitIxneviaOnAppCrash,
        Restart,
        Suicide,
        UnsupportedOSInsider,
        WindowsShutdown,
        Upgrade,
        UpgradeHelper,
        UserTerminated,
        Queryendsession,
        Forced
    }
}
