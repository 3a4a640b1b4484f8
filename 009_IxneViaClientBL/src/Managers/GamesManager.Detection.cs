using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL.Managers.Games;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>The install test of the games scan: the game's registry keys, folders and stores.</summary>
    public partial class GamesManager
    {
        partial void DetectInstalledGame(GameInfo game, ref string processPath, ref string launcherPath, ref string launcherParams)
        {
            // The launcher values count only when the game was found through them.
            if (GameDetectionHelper.IsGameInstalled(game, null, out string launcher, out string parameters, out string path))
            {
                processPath = path;
                launcherPath = launcher;
                launcherParams = parameters;
            }
            else if (GameDetectionHelper.IsInstalledByGameStore(game, out path))
            {
                processPath = path;
            }
        }
    }
}
