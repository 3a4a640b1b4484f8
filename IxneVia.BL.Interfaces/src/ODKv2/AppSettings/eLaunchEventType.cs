/*
 * Launch trigger kinds; LaunchOnGameLaunch and AppLaunchTrigger are aliases sharing values 0 and
 * 1.
 */
namespace IxneVia.BL.Interfaces.ODKv2.AppSettings
{
    public enum eLaunchEventType
    {
        GameLaunch,
        AllGamesLaunch,
        LaunchWithIxnevia,
        Unknown,
        LaunchOnGameLaunch = GameLaunch,
        AppLaunchTrigger = AllGamesLaunch
    }
}
