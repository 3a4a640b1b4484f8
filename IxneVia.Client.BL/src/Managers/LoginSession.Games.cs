using System.Text;
using System.Threading.Tasks;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.Managers.Games;

namespace IxneVia.Client.BL
{
    /// <summary>The games: the game list, the game being played, the installed games scan.</summary>
    public partial class LoginSession
    {
        private const string k_GameListPathKey = "GameListPath";
        private const string k_GameListVersionKey = "GameListVersion";

        public GamesManager GamesManager { get; private set; }

        partial void CreateGamesManager()
        {
            GamesManager = new GamesManager();
        }

        /// <summary>
        /// Sets the game list last fetched (the built-in one when there is none), then asks the
        /// server for a newer version in the background; where the list and its version are is
        /// kept in the generic settings.
        /// </summary>
        partial void StartGameList()
        {
            var settings = SettingsManager.GenericSettings;
            string path = settings.Get(k_GameListPathKey);
            var games = new BOCDictionary<GameInfo>();
            if (!GameListDeserializer.LoadGameList(path, games))
            {
                path = null;
                GameListDeserializer.LoadGameListFromStream(Encoding.UTF8.GetBytes(Properties.Resources.GamesList), games);
            }
            GamesManager.SetGameList(games);

            int.TryParse(path == null ? null : settings.Get(k_GameListVersionKey), out int version);
            Task.Run(() => GamelistFetcher.FetchServer(version, path, (list, newPath, newVersion) =>
            {
                GamesManager.SetGameList(list);
                settings.Put(k_GameListPathKey, newPath);
                settings.Put(k_GameListVersionKey, newVersion.ToString());
            }));
        }
    }
}
