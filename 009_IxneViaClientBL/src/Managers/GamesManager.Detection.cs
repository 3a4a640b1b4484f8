using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL.Managers.Games;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>The install test of the games scan: the game's registry keys, folders and stores.</summary>
    public partial class GamesManager
    {
        partial void DetectInstalledGame(GameInfo game, ref string processPath)
        {
            if (GameDetectionHelper.IsGameInstalled(game, null, out _, out _, out string path)
                || GameDetectionHelper.IsInstalledByGameStore(game, out path))
            {
                processPath = path;
            }
        }
    }
}
