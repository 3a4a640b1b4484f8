/*
 * Game-tracking contract with six events, five carrying a GameInfo and one the managed list, plus
 * a query for the game being played.
 */
using IxneVia.BL.Interfaces.DataStructures;
using System ;

namespace IxneVia.BL.Interfaces.Games
{
    public interface IGamesManagerService
    {
        event Action<BOCDictionary<GameInfo>> ManagedGamesListChanged;
        event Action<GameInfo> GameIsBeingPlayed;
				event Action<GameInfo, bool> AnyGameIsPlaying;
				event Action<GameInfo> AnyGameTerminated;
				event Action<GameInfo> GameExecuted;
				event Action<GameInfo> GameTerminated;

				GameInfo GetCurrentlyPlayedGame();
    }
}
