using System.Linq;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL.Managers.Games;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>The install test of the games scan: the game's registry keys, folders and stores.</summary>
    public partial class GamesManager
    {
        partial void DetectInstalledGame(GameInfo game, ref string processPath, ref string launcherPath, ref string launcherParams)
        {
            // The launcher keys are tried as the injection scoring tries them: the game's key, then
            // each of its list. The launcher values count only when the game was found through them.
            foreach (string launcherKey in new[] { game.LauncherDirectoryRegistryKey }.Concat(game.LauncherDirectoryRegistryKeys ?? new string[0]))
            {
                if (GameDetectionHelper.IsGameInstalled(game, launcherKey, out string launcher, out string parameters, out string path))
                {
                    processPath = path;
                    launcherPath = launcher;
                    launcherParams = parameters;
                    return;
                }
            }
            if (GameDetectionHelper.IsInstalledByGameStore(game, out string storePath))
            {
                processPath = storePath;
            }
        }
    }
}
