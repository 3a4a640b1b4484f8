/*
 * Decides whether a running game gets hardware and performance monitoring, and reads back what
 * earlier monitoring stored. It is a singleton. Initialize only subscribes to the login session's
 * BL init events. The first of those events, success or failure, runs DoInit. DoInit opens the
 * LevelDB-backed storage, applies remote configuration and hooks game start and stop events. When
 * a tracked game starts, a SessionMonitor is created over the shared storage, but it stays idle
 * until Start enables it. Monitoring can be turned off by a remote flag or by a persisted user
 * setting. GetMatchInfo and DisableMonitor read the storage, which exists only after DoInit has
 * run.
 */
using IxneVia.Client.BL.Framework.Leveldb;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.HardwareMonitor.Structures;
using IxneVia.BL.Interfaces.Games;
using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.Client.API;
using IxneVia.Client.Core.RemoteConfiguration;
using System.Threading;
using IxneVia.Client.CommonUtils;

namespace IxneVia.Client.Core.HardwareMonitor
{
    public class HardwareMonitorManager
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();

        bool _initialized = false;
        bool _started = false;

        bool _disable_monitor;

        /// <summary>
        /// Storage size cap: 5 * 1024 * 1024 bytes.
        /// </summary>
        const long kMaxDataSize = 5242880; // 5mb
        const string kDBName = "hardware_monitors.db";
        const int kDBSchemaVersion = 1;

        private Storage _database;

        /// <summary>
        /// If this value is in the tracked list, OnGameExecuted accepts every game.
        /// </summary>
        const int kAllGamesID = -1;

        static readonly Lazy<HardwareMonitorManager> _instance = new Lazy<HardwareMonitorManager>(() => new HardwareMonitorManager());
        private SessionMonitor _activeSession;
        /// <summary>
        /// Default tracked games. ReadRemoteConfiguraion clears this set and refills it when the
        /// remote config supplies a list.
        /// </summary>
        private HashSet<int> _trackGamesId = new HashSet<int>()
        {
            5426,

            21216

        };

        HardwareMonitorManager()
        {
        }

        public static HardwareMonitorManager Instance
        {
            get
            {
                return _instance.Value;
            }
        }

        /// <summary>
        /// Setup itself happens later, in DoInit. Repeat calls return at once, so the handlers are
        /// attached only once.
        /// </summary>
        public void Initialize()
        {
            if (_initialized)
                return;

            _initialized = true;
            LoginSession.Instance.DoneBLInitialize += BLInitialize;
            LoginSession.Instance.FailedBLInitialize += BLInitialize;
        }

        /// <summary>
        /// Returns false when no tracked game session exists or when either disable source is set.
        /// Otherwise it enables the current session, which then starts any match it is holding.
        /// </summary>
        public bool Start()
        {
            if (_activeSession == null)
                return false;

            if (IsMontiorDisabled())
                return false;

            _activeSession.Enable(true);
            return true;
        }

        public void Stop()
        {
            if (_activeSession == null)
                return;

            _activeSession.Enable(false);
        }

        /// <summary>
        /// Returns the raw stored match record, which is empty or null when absent. It also returns
        /// summaries of up to 20 earlier matches of the same game through matchHistory. Match
        /// indexes start at 1, and 0 means no index is stored, in which case matchHistory stays
        /// null. For example, index 25 reads summaries 24 down to 5, and index 3 reads 2 and 1.
        /// </summary>
        public object GetMatchInfo(int gameId, string matchId, out object matchHistory)
        {
            matchHistory = null;
            var key = DB.Keys.GetMatchDBKey(gameId, matchId);
            var res = _database.Get(key);
            if (string.IsNullOrEmpty(res))
                return res;

            var matchIndex = _database.Get<uint>(DB.Keys.MatchIdToIndexKey(gameId, matchId));
            if (matchIndex == 0)
                return res;

            var history = new List<MatchSummary>();
            int matchesToReport = 20;
            for (uint index = matchIndex - 1; index > 0 && matchesToReport > 0; --index, --matchesToReport)
            { 
                var matchSummary = _database.Get<MatchSummary>(DB.Keys.GetMatchSummarizeInfoKey(gameId, index));
                history.Add(matchSummary);
            }
            matchHistory = history;

            return res;
        }

        public int[] GetSupportedGames()
        {
            return _trackGamesId.ToArray();
        }

        /// <summary>
        /// Persists the user setting and does nothing if it is unchanged, so EnablementChanged is
        /// raised only on a real change. Disabling stops the current session. Re-enabling does not
        /// restart it; Start must be called.
        /// </summary>
        public void DisableMonitor(bool disable)
        {
            lock (this)
            {
                if (_database.Get<bool>("performance.disable_monitor") == disable)
                    return;

                _database.Put<bool>("performance.disable_monitor", disable);
                _logger.LogInfo("Performance monitor enable: {0} ", !disable);

                if (disable)
                    Stop();

                NotifyEnablementChanged();
            }
        }

        public bool IsMontiorDisabled(ref bool disabledByRemoteConfig)
        {
            bool disabledBySetting = false;
            return IsMontiorDisabled(ref disabledByRemoteConfig, ref disabledBySetting);
        } 

        /// <summary>
        /// The remote flag is cached when the configuration is read, while the user setting is read
        /// from storage on every call. The two are ORed together.
        /// </summary>
        public bool IsMontiorDisabled(ref bool disabledByRemoteConfig, ref bool disableBySetting)
        {
            disabledByRemoteConfig = _disable_monitor;
            disableBySetting = _database.Get<bool>("performance.disable_monitor");
            return disableBySetting | disabledByRemoteConfig;
        }

        public bool IsMontiorDisabled()
        {
            bool disabledByRemoteConfig = false;
            return IsMontiorDisabled(ref disabledByRemoteConfig);
        }

        public bool HasSession => _activeSession != null;

        /// <summary>
        /// Success and failure of BL initialization are handled the same way, under the same lock
        /// that DisableMonitor uses.
        /// </summary>
        void BLInitialize(object sender, EventArgs e)
        {
            lock (this)
            {
                DoInit();
            }
        }

        /// <summary>
        /// _started is set even when an exception occurs, so initialization is never retried. The
        /// login handlers are detached so later BL events do nothing.
        /// </summary>
        void DoInit()
        {
            try
            {
                if (_started)
                    return;

                _database = new Storage(kDBName, kDBSchemaVersion);
                _database.MaxDataSize = kMaxDataSize;

                var commonUtilLoginSession = LoginSession.Instance;
                var gamesManager = commonUtilLoginSession.GamesManager;

                commonUtilLoginSession.DoneBLInitialize -= BLInitialize;
                commonUtilLoginSession.FailedBLInitialize -= BLInitialize;

                // With log uploads disabled, GameExecuted and GameTerminated are not hooked here,
                // so no session is ever created.
                if (commonUtilLoginSession.GetSystemParam(eSystemParamTypeBool.kSP_LogsUploadDisabled, false))
                {
                    gamesManager.GameExecuted -= OnGameExecuted;

                    _logger.LogWarning("Hardware monitor is disabled");
                }
                else
                {
                    ReadRemoteConfiguraion();
                    gamesManager.GameExecuted += OnGameExecuted;
                    gamesManager.GameTerminated += OnGameTerminated;
                }

                _started = true;                

            }
            catch (Exception e)
            {
                _started = true;
                _logger.LogErrorEx("Hardware Monitor initialization error", e);
            }            
        }

        private void ReadRemoteConfiguraion()
        {
            try
            {
                var remoteGeneralConfig = RemoteConfiguration.RemoteConfiguration.GetGeneralConfig();
                if (remoteGeneralConfig == null)
                    return;

                if (remoteGeneralConfig.performance != null)
                {
                    _disable_monitor = remoteGeneralConfig.performance.disable_monitor;

                    if (remoteGeneralConfig.performance.track_events != null)
                    {
                        EventsMontiorHelper.OverrideTrackEvents(remoteGeneralConfig.performance.track_events);
                        _logger.LogInfo("Override tracked events list, {0}", string.Join(",", remoteGeneralConfig.performance.track_events));
                    }
                }
                // The list under performance takes precedence over the top-level list. When both
                // are null, the default set stays in place.
                int[] hardwareGamesToTrack = remoteGeneralConfig.performance != null && remoteGeneralConfig.performance.hardware_monitor_games != null ? remoteGeneralConfig.performance.hardware_monitor_games: remoteGeneralConfig.hardware_monitor_games;
                if (hardwareGamesToTrack == null)
                    return;
                

                _trackGamesId.Clear();
                foreach (int gameId in hardwareGamesToTrack)
                {
                    _trackGamesId.Add(gameId);
                }
            }
            catch (Exception e)
            {
                _logger.LogInfoEx("Set tracked games error", e);
            }
            finally
            {
                // Runs even on the early returns and on errors, so the disabled state is always
                // logged.
                bool disabledByRemote = false;
                if (IsMontiorDisabled(ref disabledByRemote))
                {
                    _logger.LogInfo("Pref monitor is disabled (remote: {0})", disabledByRemote);
                }
            }

            _logger.LogInfo(@"Override Hardware monitors games: " + string.Join(" ", _trackGamesId.ToArray()));
        }

        /// <summary>
        /// A session is created only when the game's NativeID is tracked, or when kAllGamesID is
        /// listed, and monitoring is not disabled. The new session is not yet enabled, and it
        /// replaces any earlier reference.
        /// </summary>
        private void OnGameExecuted(GameInfo gameInfo)
        {            
            if (!_trackGamesId.Contains(gameInfo.NativeID) && !_trackGamesId.Contains(kAllGamesID))
            {
                if (_logger.LogVerboseEnabled)
                    _logger.LogVerbose("Skip hardware tracking: " + gameInfo.NativeID);
                return;
            }

            if (IsMontiorDisabled())
                return;

            _activeSession = new SessionMonitor(_database, gameInfo);
        }

        /// <summary>
        /// Only the reference is dropped. The SessionMonitor reacts to the same termination through
        /// its own subscription.
        /// </summary>
        private void OnGameTerminated(GameInfo obj)
        {
            _activeSession = null;
        }

        /// <summary>
        /// Raised from DisableMonitor while its lock is held.
        /// </summary>
        public event EventHandler<EventArgs> EnablementChanged;
        private void NotifyEnablementChanged()
        {
            EnablementChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
