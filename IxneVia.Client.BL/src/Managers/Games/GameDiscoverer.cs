/*
 * Tries to find a game's installed process path by asking store-specific finders, first with the
 * game's Epic id and then with its Steam id. The constructor runs the whole search and returns the
 * path through its out parameter. The public Found field records whether the last finder that ran
 * succeeded. Each attempt stores a finder and a hint in fields that Detect then reads, so those
 * fields must be set before Detect is called.
 */
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.WareDetection;
using IxneVia.BL.Interfaces.Games;
using Game = IxneVia.Client.CommonUtils.WareDetection.Game;

namespace IxneVia.Client.BL.Managers.Games
{
    public class GameDiscoverer
    {
        private GameInfo _currentGameInfo;

        private GameDetectionHint _hint;

        private IGameLocationFinder _discoverer;

        /// <summary>
        /// Holds the result of the most recent Find call. It stays at its earlier value if Detect
        /// returns early or the finder throws.
        /// </summary>
        public bool Found;

        public GameDiscoverer(GameInfo gameInfo, out string o_GameProcessPath)
        {
            InitDiscoverer(gameInfo, out o_GameProcessPath);
        }

        private void InitDiscoverer(GameInfo gameInfo, out string o_GameProcessPath)
        {
            o_GameProcessPath = string.Empty;
            _currentGameInfo = gameInfo;

            if (_currentGameInfo.EpicId != null)
            {
                _discoverer = new EpicGameHintDiscoverer();
                _hint = new GameDetectionHint { HintKey = _currentGameInfo.EpicId, HintType = GameDetectionHintType.EpicId };
                Detect(out o_GameProcessPath);
            }

            // The check looks at the path, not at Found. Steam runs only when the Epic attempt
            // left the path empty and SteamId is positive. Example: EpicId null and SteamId 570
            // skip Epic and search with the hint key "570".
            if (o_GameProcessPath == string.Empty && _currentGameInfo.SteamId > 0)
            {
                _discoverer = new SteamGameHintDiscoverer();
                _hint = new GameDetectionHint { HintKey = _currentGameInfo.SteamId.ToString(), HintType = GameDetectionHintType.SteamId };
                Detect(out o_GameProcessPath);
            }
        }

        private bool Detect(out string o_gameProcessPath)
        {
            // Resetting to empty means an early return, or an exception thrown before Find assigns
            // the path, hands InitDiscoverer the string.Empty it tests to decide whether to try
            // Steam.
            o_gameProcessPath = string.Empty;

            try
            {
                if (_discoverer == null)
                {
                    return false;
                }

                // Find receives a new Game carrying only the id, a hint built from the stored key
                // and type, and the game title.
                Found = _discoverer.Find(new Game { Id = _currentGameInfo.ID }, new GameDetectionHint { HintKey = _hint.HintKey, HintType = _hint.HintType }, _currentGameInfo.GameTitle,
                    out o_gameProcessPath);

                return Found;
            }
            catch
            {
                // Any exception from a finder is swallowed and reported as not found.
                return false;
            }
        }
    }
}
