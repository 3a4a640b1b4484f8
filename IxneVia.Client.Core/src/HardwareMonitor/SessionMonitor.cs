/*
 * Monitors one run of a game. It follows match start and end, drives a MatchMonitor for each
 * match, and stores each finished match in the shared storage. Game events arrive through
 * GameEventsBus as an IGameEventsConsumer, and termination arrives through GamesManager. Match
 * start, match end from info updates, and ping updates are queued onto a dedicated ProcessQueue
 * worker, so they run in arrival order. When a MatchMonitor reports its result, the match, its
 * summary, the id-to-index mapping and the per-game counter are written in one batch, and the
 * stored list is trimmed to a cap. Shared state is guarded by the static _sync lock.
 */
using IxneVia.Client.BL.Framework.Leveldb;
using IxneVia.Client.BL;
using IxneVia.Client.Core.HardwareMonitor.Structures;
using IxneVia.Client.Core.ODKv2.Games.Events.EventsBus;
using IxneVia.Client.CommonUtils.Helper;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Privacy;
using IxneVia.Client.CommonUtils.Utils.Privacy;
using IxneVia.BL.Interfaces.Games;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Win32;
using C_API = ODKv2API;

namespace IxneVia.Client.Core.HardwareMonitor
{
    class SessionMonitor : IGameEventsConsumer
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();

        /// <summary>
        /// Static, so every SessionMonitor instance and the per-game index counter share one lock.
        /// </summary>
        private static object _sync = new object();

        internal const int kMinSessionCountToIndication = 10;
        internal const int kMaxDBMatches = 100;
        /// <summary>
        /// Cap on stored matches. It defaults to kMaxDBMatches and can be raised or lowered by the
        /// static constructor.
        /// </summary>
        static readonly uint _maxDbMatches;

        /// <summary>
        /// Reads an optional registry value. A missing value, a non-positive value, or one whose
        /// cast fails (the exception is swallowed) keeps 100. For example, 250 sets the cap to 250.
        /// </summary>
        static SessionMonitor()
        {
            _maxDbMatches = kMaxDBMatches;
            try
            {
                var regVal = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\IxneviaQA\", "MaxPerformanceMatches", 0);
                if (regVal == null)
                    return;

                int maxMatches = (int) regVal;
                if (maxMatches <= 0)
                    return;

                _maxDbMatches = (uint)maxMatches;

                _logger.LogInfo("override max saved performance matches: " + maxMatches);
            }
            catch { }

        }

        private readonly Storage _dataBase;
        private readonly GameInfo _gameInfo;
        private readonly DateTime _sessionStartTime;

        private ProcessQueue<Action> _monitorActionThread;
        private MatchMonitor _currentMatch;

        /// <summary>
        /// Copied into ProcessesMonitor.GameProcessId of each saved match.
        /// </summary>
        private uint _procesId = 0;
        /// <summary>
        /// Set when the session ends. OnMatchInfoReay then stops the collector process after the
        /// final match is reported.
        /// </summary>
        bool _terminated = false;
        bool _enable = false;
        public SessionMonitor(Storage dataBase, GameInfo gameInfo)
        {
            _dataBase = dataBase;
            _gameInfo = gameInfo;
            _sessionStartTime = DateTime.Now;
            _procesId = gameInfo.ProcessID;
            InitNewSession();
        }

        /// <summary>
        /// Disabling cancels and drops the current match. Enabling starts a match that
        /// OnMatchStarted created while the session was disabled. Passing the current state does
        /// nothing.
        /// </summary>
        public void Enable(bool enabled)
        {
            lock (_sync)
            {
                if (enabled == _enable)
                    return;

                _enable = enabled;

                _logger.LogInfo("Monitor session state changed: {0}", _enable);

                if (!_enable)
                {
                    if (_currentMatch != null)
                    {
                        _currentMatch.Cancel();
                        _currentMatch = null;
                    }
                    return;
                }

                if (_currentMatch != null)
                {
                    _logger.LogWarning("starting new match (delayed)");
                    _currentMatch.Start();
                }
            }
        }

        /// <summary>
        /// The worker runs each queued Action in order. Registering with the bus and with
        /// GameTerminated is what feeds the monitor its events.
        /// </summary>
        private void InitNewSession()
        {
            _monitorActionThread = new ProcessQueue<Action>(action => { action(); }, name: "HW monitor"); 
            LoginSession.Instance.GamesManager.GameTerminated += OnGameTerminated;
            GameEventsBus.Instance.Register(this);
            _monitorActionThread.Start();
        }

        /// <summary>
        /// Reacts only to its own game's NativeID. It unsubscribes first, then ends the session on
        /// the thread pool instead of on the event thread.
        /// </summary>
        private void OnGameTerminated(GameInfo obj)
        {
            if (obj.NativeID != _gameInfo.NativeID)
                return;

            LoginSession.Instance.GamesManager.GameTerminated -= OnGameTerminated;
            Task.Run(() => { OnSessionEnded(); });
        }

        #region DB
        /// <summary>
        /// Per-game counters are kept in one stored dictionary. The first match of a game gets 1
        /// and later matches count up; for example, {5426: 7} gives 8. The updated dictionary goes
        /// into the caller's batch, so the counter moves only when that batch is committed. If
        /// reading fails, 1 is returned.
        /// </summary>
        uint GetMatchIndex(int gameId, LevelDBBatchWriter writer)
        {
            uint index = 1;
            Dictionary<int, uint> matchesIndexer = null;
            lock (_sync)
            {
                try
                {
                    matchesIndexer = _dataBase.Get<Dictionary<int, uint>>(DB.Keys.kMatcheIndexing);
                    if (matchesIndexer == null)
                    {
                        matchesIndexer = new Dictionary<int, uint>();
                    }

                    if (!matchesIndexer.ContainsKey(gameId))
                        matchesIndexer[gameId] = 1;
                    else
                        matchesIndexer[gameId]++;
                }
                catch (Exception e)
                {
                    _logger.LogErrorEx("Get match index error " + gameId, e);
                    return index;
                }
                finally
                {
                    if (matchesIndexer != null)
                    {
                        index = matchesIndexer[gameId];
                        writer.Put<Dictionary<int, uint>>(DB.Keys.kMatcheIndexing, matchesIndexer);
                    }
                }

            }

            return index;
        }
        /// <summary>
        /// Deletes the match stored under MatchListKeys[0], together with its summary and
        /// id-to-index keys. Index 0 means no summary was written, so none is deleted. The key is
        /// then popped from the list.
        /// </summary>
        void RemoveLastMatch(Matches matchesList,LevelDBBatchWriter batchWriter)
        {
            string key = matchesList.MatchListKeys[0];
            MatchInfo oldLastMatch = _dataBase.Get<MatchInfo>(key);
            if (oldLastMatch != null)
            {
                if (oldLastMatch.Index != 0)
                    batchWriter.Delete(DB.Keys.GetMatchSummarizeInfoKey(oldLastMatch.GameId, oldLastMatch.Index));

                batchWriter.Delete(DB.Keys.MatchIdToIndexKey(oldLastMatch.GameId, oldLastMatch.ID));
            }

            batchWriter.Delete(key);
            matchesList.Pop();
        }

        #endregion


        #region Events

        /// <summary>
        /// Runs on the worker thread. A match that is still running is ended first so its result
        /// gets reported. The new MatchMonitor is created even when the session is disabled, so
        /// Enable(true) can start it later.
        /// </summary>
        private void OnMatchStarted(string matchId)
        {
            lock (_sync)
            {
                if (_currentMatch != null && _currentMatch.IsRunning)
                {
                    _logger.LogWarning("New match started, buy previous |{0}| match still running!", _currentMatch.MatchId);
                    OnMatchEnded();
                }

                _currentMatch = new MatchMonitor(matchId, _gameInfo, _sessionStartTime, OnMatchInfoReay);

                if (!_enable)
                {
                    _logger.LogWarning("Skip monitor match - not active");
                    return;
                }

                _currentMatch.Start();
            }
        }

        /// <summary>
        /// Callback from MatchMonitor with the finished result. The writes share one batch, so the
        /// record, list, summary, index mapping and counter are saved together. The finally block
        /// clears _currentMatch only if it is still the reporting match.
        /// </summary>
        private void OnMatchInfoReay(MatchMonitor sender, MatchInfo matchInfo)
        {
            try
            {
                if (matchInfo == null)
                    return;

                lock (_sync)
                {
                    try
                    {
                        using (var batchWriter = _dataBase.Stroage.CreateBatchWriter(true))
                        {
                            matchInfo.Index = GetMatchIndex(matchInfo.GameId, batchWriter);

                            if (matchInfo.ProcessesMonitor != null)
                                matchInfo.ProcessesMonitor.GameProcessId = _procesId;

                            if (!batchWriter.Put<MatchInfo>(matchInfo.Key, matchInfo))
                            {
                                _logger.LogError("Fail to insert match info: {0}", matchInfo.GetMatchID());
                                return;
                            }

                            var matchesList = _dataBase.Get<Matches>(DB.Keys.kMatches);
                            if (matchesList == null)
                                matchesList = new Matches();

                            // Trims before pushing. For example, with a cap of 100 and 100 stored
                            // keys, one entry is removed, so the list holds 100 after the push.
                            while (matchesList.MatchListKeys.Count >= _maxDbMatches)
                                RemoveLastMatch(matchesList, batchWriter);
                            

                            matchesList.Push(matchInfo.Key);

                            batchWriter.Put<Matches>(DB.Keys.kMatches, matchesList);
                            // HardwareMonitorManager.GetMatchInfo walks these game-and-index
                            // summaries backwards to build the history.
                            batchWriter.Put<MatchSummary>(DB.Keys.GetMatchSummarizeInfoKey(matchInfo.GameId, matchInfo.Index), new MatchSummary() { ID = matchInfo.ID, FPSAvg = matchInfo.FPS.Average, PingAvg = matchInfo.Ping.Average, StartTime = matchInfo.StartTime });
                            batchWriter.Put<uint>(DB.Keys.MatchIdToIndexKey(matchInfo.GameId, matchInfo.ID), matchInfo.Index);

                            // Uploads only when the Advertising privacy mode is allowed. Local
                            // storage happens either way.
                            if (PrivacyHelper.ModeAllowed(eModesConsts.Advertising))
                                Uploader.UploadMatch(matchInfo);
                        }
                        return;
                    }
                    catch (Exception e)
                    {
                        _logger.LogErrorEx("Match info ready error: " + matchInfo.GetMatchID(), e);
                        return;
                    }
                }
            }
            finally
            {
                if (sender == _currentMatch)
                {
                    _currentMatch = null;
                }

                if (_terminated)
                    ProcessMonitorController.StopCollectorProcess();
            }
        }

        /// <summary>
        /// Runs on the thread pool. It ends the current match as part of termination and shuts the
        /// worker down. Unregistering from the bus runs in finally, so it happens even if the
        /// shutdown throws.
        /// </summary>
        private void OnSessionEnded()
        {
            try
            {
                lock (_sync)
                {
                    _terminated = true;
                    OnMatchEnded(sessionTerminated: true);
                    _monitorActionThread?.Stop();
                    _monitorActionThread?.Dispose();
                }

                return;
            }
            catch
            {
                return;
            }
            finally
            {
                GameEventsBus.Instance.Unregister(this);
            }
        }

        /// <summary>
        /// With a current match, End asks it to report, and stopping the collector waits for
        /// OnMatchInfoReay through _terminated. Without a match, the collector is stopped at once
        /// on termination.
        /// </summary>
        private void OnMatchEnded(bool sessionTerminated = false)
        {
            lock (_sync)
            {
                if (_currentMatch != null)
                {
                    _currentMatch.End(sessionTerminated);
                    return;
                }

                if (sessionTerminated)
                    ProcessMonitorController.StopCollectorProcess();
            }
        }

        /// <summary>
        /// Events for other games are ignored. Events with the match or match_info feature are
        /// consumed by HandleMatchFeature. Any other event reaches the current match only if
        /// EventsMontiorHelper allows its name.
        /// </summary>
        public void OnEvent(int game_id, GameEventsMetaData data)
        {
            try
            {
                if (game_id != _gameInfo.NativeID)
                    return;

                if (HandleMatchFeature(data))
                    return;

                if (_currentMatch == null)
                    return;

                if (EventsMontiorHelper.ShouldRecordEvent(data.Name))
                    _currentMatch.OnEvent(data.Name, data.Data);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx($"Event error (gid:{game_id} meta:{data})", e);
            }
        }
        
        /// <summary>
        /// Handles match start and end reported as info. Ping values are forwarded only while a
        /// match exists.
        /// </summary>
        public void OnInfo(int game_id, C_API.OdkV2GameEventsInfo metaData)
        {
            try
            {
                if (game_id != _gameInfo.NativeID)
                    return;

                if (IsMatchStartEndInfo(metaData))
                    return;

                if (_currentMatch == null)
                    return;

                IsPingInfo(metaData);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx($"Info error (gid:{game_id} meta:{metaData})", e);
            }
        }

        public void OnNativeEvent(int game_id, string name, string data)
        {            
        }

        public void OnNativeInfo(int game_id, C_API.OdkV2GameEventsInfo metaData)
        {            
        }


        /// <summary>
        /// An empty pseudo_match_id means the match ended, and a non-empty one starts a match with
        /// that id. For example, "abc" queues OnMatchStarted("abc"), and "" queues OnMatchEnded.
        /// </summary>
        bool IsMatchStartEndInfo(C_API.OdkV2GameEventsInfo metaData)
        {
            if (metaData.feature != "match_info" && metaData.feature != "matchState")
                return false;

            if (metaData.category != "match_info")
                return false;

            if (metaData.key != "pseudo_match_id")
                return false;

            if (string.IsNullOrEmpty(metaData.value))
            {
                _monitorActionThread.Enqueue(() => { OnMatchEnded(); });                
            }
            else
            {
                _monitorActionThread.Enqueue(() => { OnMatchStarted(metaData.value); });                
            }

            return true;
        }

        /// <summary>
        /// A non-numeric ping still counts as handled but is dropped. The current match is checked
        /// again on the worker because it may be gone by then.
        /// </summary>
        bool IsPingInfo(C_API.OdkV2GameEventsInfo metaData)
        {
            if (metaData.feature != "counters")
                return false;

            if (metaData.category != "performance")
                return false;

            if (metaData.key != "ping")
                return false;

            int ping = 0;
            if (!int.TryParse(metaData.value, out ping))
                return true;

            _monitorActionThread.Enqueue(() => 
            {
                lock (_sync)
                {
                    if (_currentMatch != null)
                        _currentMatch.LastKnowPing = ping;
                }
            });

            return true;
        }
        #endregion

        /// <summary>
        /// Claims every event with the match or match_info feature. Only matchEnd or match_end act,
        /// ending the match directly rather than through the worker. Starts come only through info
        /// updates.
        /// </summary>
        bool HandleMatchFeature(GameEventsMetaData data)
        {
            if (data.Feature != "match" && data.Feature != "match_info")
                return false;

            if (data.Name == "matchEnd" || data.Name == "match_end")
                OnMatchEnded();

            return true;
        }
    }
}
