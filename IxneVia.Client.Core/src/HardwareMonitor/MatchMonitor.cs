/*
 * Samples one match once per second on a thread-pool thread and collects process data alongside,
 * then passes the filled MatchInfo to a callback when sampling stops. Each tick records the game
 * FPS, the last known ping and at most one queued game event. Start sets the running flag, starts
 * process collection and queues CollectLoop. End or Cancel clears the flag, so the loop exits
 * after its current sleep. OnEvent can be called from other threads because it only enqueues.
 * OnMatchEnded computes averages, may stop the collector process, and skips the callback when the
 * match was canceled.
 */
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.Core.HardwareMonitor.Structures;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace IxneVia.Client.Core.HardwareMonitor
{
    internal class MatchMonitor
    {
        private const int kMonitorIntervalMS = 1000;
        private bool _stopProcessOnEnd = false;
        private bool _isRunning = false;
        private bool _canceled = false;
        private readonly Action<MatchMonitor, Structures.MatchInfo> _matchEndCB = null;
        private static readonly ILogger _logger = LogHelper.GetLogger(false);

        private Structures.MatchInfo _matchInfo = new Structures.MatchInfo();
        private ProcessMonitorController _processesMontior = null;
        private ConcurrentQueue<EventCounter> _pendingEvent = new ConcurrentQueue<EventCounter>();

        internal MatchMonitor(string matchId, GameInfo gameInfo, DateTime sessionStartTime, Action<MatchMonitor, Structures.MatchInfo> matchEndCB)
        {
            // -1 means no ping is known. CollectLoop stores -1 samples but leaves them out of the
            // ping sum.
            this.LastKnowPing = -1;
            this._matchEndCB = matchEndCB;
            this._matchInfo.GameId = gameInfo.NativeID;
            this._matchInfo.ID = matchId;
            this._matchInfo.SessionStartTime = sessionStartTime.ToUnixEpochTime();
            this._matchInfo.Session = LoginSession.Instance.IxneviaTracking.CurrentGameSessionId;
            _processesMontior = new ProcessMonitorController();

        }

        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
        }

        public void Start()
        {
            if (_isRunning)
            {
                return;
            }
            _logger.LogInfo("Start new match monitor gid:{0}", this._matchInfo.GameId);
            _isRunning = true;
            // Start collect Process information. 
            _processesMontior.StartAsync();

            ThreadPool.QueueUserWorkItem((state) => CollectLoop());
        }

        public void End(bool sessionEnded)
        {
            try
            {
                if (!_isRunning)
                {
                    return;
                }

                _isRunning = false;
            }
            finally
            {
                // The finally stores the flag even on the early return taken when the monitor is
                // not running. OnMatchEnded reads it to decide whether to stop the collector
                // process.
                _stopProcessOnEnd = sessionEnded;
            }
        }

        public void Cancel()
        {
            if (!_isRunning)
            {
                return;
            }
            _logger.LogWarning("Cancel running session");
            // Makes OnMatchEnded stop the collector process and return before invoking the
            // callback.
            _canceled = true;
            _isRunning = false;
        }

        public int LastKnowPing { get; set; }
        public string MatchId { get { return _matchInfo.ID; } }

        internal void OnEvent(string name, object data)
        {
            // Data is turned into a trimmed string, and null data becomes an empty string.
            _pendingEvent.Enqueue(new EventCounter()
            {
                Name = name,
                Data = data?.ToString().Trim() ?? string.Empty
            });
        }

        void CollectLoop()
        {
            try
            {
                var sw = new Stopwatch();
                sw.Start();
                var lastRecord = sw.ElapsedMilliseconds;

                _matchInfo.StartTime = DateTime.UtcNow.ToUnixEpochTime();
                this._stopProcessOnEnd = false;
                while (_isRunning)
                {
                    // Record FPS
                    var fps = LoginSession.Instance.OverlayService.GetGameFps();
                    // A missing FPS reading is stored as -1 but adds 0 to the sum. For example,
                    // readings 60, null and 58 give Data [60, -1, 58] and DataSum 118.
                    var fpsValue = fps ?? -1;
                    _matchInfo.FPS.Data.Add(fpsValue);
                    _matchInfo.FPS.DataSum += fps ?? 0;

                    // Record Ping
                    var ping = LastKnowPing ;
                    _matchInfo.Ping.Data.Add(ping);
                    if (ping != -1)
                    {
                        _matchInfo.Ping.DataSum += ping;
                    }

                    // Record events
                    EventCounter ev = null;
                    // Only one event is taken per tick, and an empty queue leaves ev null. So
                    // Events gets one entry per second, often null, and three events arriving
                    // within one second are recorded over three ticks.
                    _pendingEvent.TryDequeue(out ev);
                    _matchInfo.Events.Add(ev);

                    // validate on intervals
                    var time = sw.ElapsedMilliseconds - lastRecord;
                    // Logs only when the gap between ticks exceeds 1500 ms and verbose logging is
                    // on.
                    if (time > kMonitorIntervalMS + 500 && _logger.LogVerboseEnabled)
                    {
                        _logger.LogVerbose("Match monitor interval out of scope {0}", time);
                    }
                    // This is read before the sleep, so the next measured gap includes the sleep
                    // plus that tick's sampling work.
                    lastRecord = sw.ElapsedMilliseconds;

                    Thread.Sleep(kMonitorIntervalMS);
                }
                sw.Stop();
                _matchInfo.EndTime = DateTime.UtcNow.ToUnixEpochTime();
                _processesMontior.Stop();
                OnMatchEnded();
            }
            catch (Exception e)
            {
                // After an error, EndTime is not set and the process monitor is not stopped here,
                // but the data gathered so far still goes through OnMatchEnded.
                _logger.LogCriticalEx("Match collect data loop error", e);
                OnMatchEnded();
            }
        }

        void OnMatchEnded()
        {
            // The return values are not used.
            this._matchInfo.FPS.GetAverage();
            this._matchInfo.Ping.GetAverage();
            _matchInfo.ProcessesMonitor = _processesMontior.CollectProcessInfoData();
            if (_stopProcessOnEnd || _canceled)
            {
                _logger.LogInfo("session ended, stopping monitor process");
                ProcessMonitorController.StopCollectorProcess();
            }

            try
            {
                if (_canceled)
                {
                    _logger.LogInfo("Match monitored canceled");
                    return;
                }

                this._matchEndCB?.Invoke(this, _matchInfo);
            }
            finally
            {
                // Runs even after the cancel return or a throwing callback, so events still queued
                // are dropped.
                while(_pendingEvent .Count >0)
                {
                    EventCounter ev = null;
                    _pendingEvent.TryDequeue(out ev);
                }
            }
        }
    }
}
