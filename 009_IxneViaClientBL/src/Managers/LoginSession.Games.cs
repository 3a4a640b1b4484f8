using IxneVia.Client.BL.Managers;

namespace IxneVia.Client.BL
{
    /// <summary>The games: the game list, the game being played, the installed games scan.</summary>
    public partial class LoginSession
    {
        public GamesManager GamesManager { get; private set; }

        partial void CreateGamesManager()
        {
            GamesManager = new GamesManager();
        }
    }
}
