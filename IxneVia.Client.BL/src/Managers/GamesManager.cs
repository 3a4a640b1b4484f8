using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers.Games;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// The games the client knows (the game list), the game being played now with the minutes
    /// played per genre, and the scan for installed games. Created by LoginSession
    /// (Managers/LoginSession.Games.cs); the install test of the scan is in
    /// GamesManager.Detection.cs.
    /// </summary>
    public partial class GamesManager : Games.Interfaces.IGamesManagerEmitter, IGameDetectionProvider
    {
        public enum GameLaunchResult
        {
            None,
            GameNotFound,
            GameNotInstalled,
            LaunchFailed,
        }

        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        private readonly object m_Lock = new object();
        private BOCDictionary<GameInfo> m_Games = new BOCDictionary<GameInfo>();
        private readonly Dictionary<int, InstalledGameInfo> m_InstalledGames = new Dictionary<int, InstalledGameInfo>();
        private readonly Dictionary<string, int> m_GenreMinutes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        // The games whose processes run, by process id (the process watcher's thread only).
        private readonly Dictionary<uint, GameInfo> m_GameProcesses = new Dictionary<uint, GameInfo>();
        private GameInfo m_CurrentlyPlayedGame;
        private DateTime m_CurrentGameStart;
        private GameInfo m_MostRecentlyPlayedGame;
        private volatile bool m_CancelDetection;

        public event Action<BOCDictionary<GameInfo>> ManagedGamesListChanged;
        public event Action<GameInfo> GameIsBeingPlayed;
        public event Action<GameInfo, bool> AnyGameIsPlaying;
        public event Action<GameInfo> AnyGameTerminated;
        public event Action<GameInfo> GameExecuted;
        public event Action<GameInfo> GameTerminated;

        /// <summary>Raised as the scan for installed games moves on; read GameDetectionProgress.</summary>
        public event EventHandler GameDetectionProgressChanged;

        /// <summary>Raised when the scan finds a game installed, or finds it in a new place.</summary>
        public event EventHandler InstalledGameAddedOrUpdated;

        /// <summary>The scan's progress in percent, -1 when no scan runs.</summary>
        public int GameDetectionProgress { get; private set; } = -1;

        public GamesManager()
        {
            CreateSettings();
        }

        /// <summary>Creates the per-game settings on this manager (GamesManager.Settings.cs).</summary>
        partial void CreateSettings();

        #region Game list

        /// <summary>Replaces the game list (from the game-list file or the server).</summary>
        internal void SetGameList(IEnumerable<GameInfo> games)
        {
            BOCDictionary<GameInfo> list = new BOCDictionary<GameInfo>(games);
            lock (m_Lock)
            {
                m_Games = list;
            }
            ManagedGamesListChanged?.Invoke(list);
        }

        /// <summary>The game list now; the add-game window's choice of a game lists it.</summary>
        public List<GameInfo> Games
        {
            get
            {
                lock (m_Lock)
                {
                    return m_Games.Values.ToList();
                }
            }
        }

        public GameInfo GetGameInfoByID(int id)
        {
            return Games.FirstOrDefault(g => g.ID == id);
        }

        /// <summary>Every entry of a game: the ids of one game class differ in their last digit.</summary>
        public IList<GameInfo> GetGameInfosClassID(int gameClassId)
        {
            return Games.Where(g => g.GetGameClassId() == gameClassId).ToList();
        }

        public GameInfo GetFirstGameInfoByClassId(int gameClassId)
        {
            return Games.FirstOrDefault(g => g.GetGameClassId() == gameClassId);
        }

        /// <summary>The launcher entries that start the game class (each entry's LauncherGameClassId).</summary>
        public IList<GameInfo> GetGameLaunchersByClassId(int gameClassId)
        {
            return GetGameInfosClassID(gameClassId)
                .Where(g => g.LauncherGameClassId > 0)
                .SelectMany(g => GetGameInfosClassID(g.LauncherGameClassId))
                .Distinct()
                .ToList();
        }

        #endregion

        #region Playing

        public GameInfo GetCurrentlyPlayedGame()
        {
            return m_CurrentlyPlayedGame;
        }

        public string GetCurrentlyPlayedGameName()
        {
            return m_CurrentlyPlayedGame?.GameTitle;
        }

        public string GetMostRecentlyPlayedGameTitleBySettings()
        {
            return (m_CurrentlyPlayedGame ?? m_MostRecentlyPlayedGame)?.GameTitle;
        }

        /// <summary>
        /// Hears the process watcher (LoginSession.Processes.cs): a process that starts is scored
        /// against the game list (GameInjectionScoringHelper.GetProcessScore); when it is a known
        /// game, or a game's launcher, that game or launcher starts, and its quit ends it.
        /// </summary>
        internal void OnProcessStateChanged(OWProcessInfo process, eProcessStateValue state)
        {
            GameInfo game;
            if (state == eProcessStateValue.Entered)
            {
                var info = new ProcessNotificationInfo(Path.GetFileName(process.Name), process.ID, Path.GetDirectoryName(process.Name),
                                                    process.CommandLine, LoginSession.Instance.TimingManager.CurrentTime);
                GameInjectionScoringHelper.GetProcessScore(m_Games, new Dictionary<GameInfo, int>(), info, info.LaunchedTime, out game);
                GameInjectionScoringHelper.DetectedProcesses.Add(info);
                if (game?.Type == eProcessType.Launcher)
                {
                    OnLauncherStarted(process.ID, game);
                }
                else if (game != null)
                {
                    m_GameProcesses[process.ID] = game;
                    OnGameStarted(game);
                }
            }
            else if (state == eProcessStateValue.Quit)
            {
                GameInjectionScoringHelper.RemoveDetectedProcess(process.ID);
                OnLauncherTerminated(process.ID);
                if (m_GameProcesses.TryGetValue(process.ID, out game) && m_GameProcesses.Remove(process.ID))
                {
                    OnGameTerminated(game);
                }
            }
        }

        /// <summary>
        /// Called by the process watcher when a process of a known game starts; AnyGameIsPlaying
        /// carries whether the game's overlay is turned off in its settings.
        /// </summary>
        internal void OnGameStarted(GameInfo game)
        {
            m_CurrentlyPlayedGame = game;
            m_CurrentGameStart = DateTime.UtcNow;
            GameExecuted?.Invoke(game);
            GameIsBeingPlayed?.Invoke(game);
            AnyGameIsPlaying?.Invoke(game, Settings.GetGame(game.GetGameClassId())?.OverlayDisabled ?? false);
        }

        /// <summary>
        /// Called by the process watcher when the game's process ends: the minutes played count
        /// for each of the game's genres.
        /// </summary>
        internal void OnGameTerminated(GameInfo game)
        {
            if (m_CurrentlyPlayedGame != null && m_CurrentlyPlayedGame.ID == game.ID)
            {
                AddGenreMinutes(game, (int)(DateTime.UtcNow - m_CurrentGameStart).TotalMinutes);
                m_CurrentlyPlayedGame = null;
            }
            m_MostRecentlyPlayedGame = game;
            GameTerminated?.Invoke(game);
            AnyGameTerminated?.Invoke(game);
        }

        private void AddGenreMinutes(GameInfo game, int minutes)
        {
            if (string.IsNullOrEmpty(game.GameGenres))
            {
                return;
            }
            lock (m_Lock)
            {
                foreach (string genre in game.GameGenres.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string key = genre.Trim();
                    m_GenreMinutes.TryGetValue(key, out int sum);
                    m_GenreMinutes[key] = sum + minutes;
                }
            }
        }

        /// <summary>The minutes played per game genre.</summary>
        public IDictionary<string, int> GetGameGenresCounts()
        {
            lock (m_Lock)
            {
                return new Dictionary<string, int>(m_GenreMinutes, StringComparer.OrdinalIgnoreCase);
            }
        }

        #endregion

        #region Installed games

        /// <summary>The games the scan or the user found installed.</summary>
        public List<InstalledGameInfo> GetInstalledGamesInfo()
        {
            lock (m_Lock)
            {
                return m_InstalledGames.Values.ToList();
            }
        }

        /// <summary>
        /// Scans the game list for installed games on a background thread; the callback runs
        /// when the scan ends or is cancelled. A scan already running is not started twice.
        /// </summary>
        public void CheckForInstalledSupportedGamesAsync(AsyncCallback callback)
        {
            lock (m_Lock)
            {
                if (GameDetectionProgress != -1)
                {
                    return;
                }
                GameDetectionProgress = 0;
            }
            m_CancelDetection = false;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                DetectInstalledGames();
                callback?.Invoke(null);
            });
        }

        public void CancelGameDetectionProcess()
        {
            m_CancelDetection = true;
        }

        internal void DetectInstalledGames()
        {
            List<GameInfo> games = Games;
            try
            {
                for (int i = 0; i < games.Count && !m_CancelDetection; i++)
                {
                    DetectAndStore(games[i]);
                    GameDetectionProgress = (i + 1) * 100 / games.Count;
                    GameDetectionProgressChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("installed games scan failed", ex);
            }
            finally
            {
                GameDetectionProgress = -1;
                GameDetectionProgressChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>True when an entry of the game class is installed; the scan's test for one game.</summary>
        public bool DetectGame(int gameClassId)
        {
            return GetGameInfosClassID(gameClassId).Any(DetectAndStore);
        }

        private bool DetectAndStore(GameInfo game)
        {
            string path = null, launcherPath = null, launcherParams = null;
            DetectInstalledGame(game, ref path, ref launcherPath, ref launcherParams);
            return !string.IsNullOrEmpty(path) && StoreInstalledGame(game, path, false, launcherPath, launcherParams);
        }

        private bool StoreInstalledGame(GameInfo game, string path, bool manuallyAdded, string launcherPath = null, string launcherParams = null)
        {
            bool changed;
            lock (m_Lock)
            {
                changed = !m_InstalledGames.TryGetValue(game.ID, out InstalledGameInfo old) || old.ProcessPath != path;
                m_InstalledGames[game.ID] = new InstalledGameInfo
                {
                    GameInfoID = game.ID,
                    GameInfoClassID = game.GetGameClassId(),
                    ProcessPath = path,
                    LauncherPath = launcherPath,
                    LauncherCommandLineParams = launcherParams,
                    LastTimeVerified = DateTime.UtcNow,
                    ManuallyAdded = manuallyAdded,
                };
            }
            // The games settings keep the detected game (UndetectedGame asks DetectGame for that record).
            (Settings as GamesSettingsManager)?.GameDetected(game, false, manuallyAdded, launcherPath, launcherParams, path);
            if (changed)
            {
                InstalledGameAddedOrUpdated?.Invoke(this, EventArgs.Empty);
            }
            return true;
        }

        /// <summary>
        /// Adds a game from the folder the user chose: an entry of the game class whose process
        /// file is in that folder or below. Returns that entry, or null.
        /// </summary>
        public GameInfo TryToManuallyAddGame(string folder, int gameClassId)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return null;
            }
            foreach (GameInfo game in GetGameInfosClassID(gameClassId))
            {
                foreach (string processName in game.ProcessNames ?? new string[0])
                {
                    string path;
                    try
                    {
                        path = Directory.EnumerateFiles(folder, Path.GetFileName(processName), SearchOption.AllDirectories).FirstOrDefault();
                    }
                    catch (Exception ex)
                    {
                        s_Logger.LogWarningEx("manual game search failed: " + folder, ex);
                        return null;
                    }
                    if (path != null)
                    {
                        StoreInstalledGame(game, path, true);
                        return game;
                    }
                }
            }
            return null;
        }

        /// <summary>Starts an installed game of the class; None when it started.</summary>
        public GameLaunchResult LaunchGame(int gameClassId)
        {
            IList<GameInfo> games = GetGameInfosClassID(gameClassId);
            if (games.Count == 0)
            {
                return GameLaunchResult.GameNotFound;
            }
            GameInfo game;
            InstalledGameInfo installed;
            lock (m_Lock)
            {
                game = games.FirstOrDefault(g => m_InstalledGames.ContainsKey(g.ID));
            }
            if (game == null)
            {
                game = games.FirstOrDefault(DetectAndStore);
                if (game == null)
                {
                    return GameLaunchResult.GameNotInstalled;
                }
            }
            lock (m_Lock)
            {
                installed = m_InstalledGames[game.ID];
            }
            // A game found through its launcher starts through it, with the launcher's parameters.
            bool byLauncher = !string.IsNullOrEmpty(installed.LauncherPath);
            string path = byLauncher ? installed.LauncherPath : installed.ProcessPath;
            try
            {
                Process.Start(new ProcessStartInfo(path, (byLauncher ? installed.LauncherCommandLineParams : game.LaunchParams) ?? string.Empty)
                {
                    WorkingDirectory = Path.GetDirectoryName(path),
                    UseShellExecute = true,
                });
                return GameLaunchResult.None;
            }
            catch (Exception ex)
            {
                s_Logger.LogWarningEx("game launch failed: " + path, ex);
                return GameLaunchResult.LaunchFailed;
            }
        }

        /// <summary>Sets the paths of the game's process and launcher, and the launcher's parameters, when the game is installed (GamesManager.Detection.cs).</summary>
        partial void DetectInstalledGame(GameInfo game, ref string processPath, ref string launcherPath, ref string launcherParams);

        #endregion
    }
}
