using IxneVia.BL.Interfaces.Games;

namespace IxneVia.Client.BL.Managers.Games.Interfaces
{
    /// <summary>The games manager as the source of the games' events (GamesManager).</summary>
    public interface IGamesManagerEmitter : IGamesManagerService
    {
    }
}
