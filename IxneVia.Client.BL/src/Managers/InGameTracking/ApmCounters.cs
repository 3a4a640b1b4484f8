/*
 * Accumulates per-session activity figures: elapsed and idle time, mouse travel measured from a
 * baseline, and per-key press counts. Start resets everything and stores the mouse reading passed
 * in as the baseline; TotalTime runs live until Stop freezes it.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace IxneVia.Client.BL.Managers.InGameTracking
{
    class ApmCounters
    {
        public const string kMousePrefix = "M_";
        
        private DateTime _startTime;

        private TimeSpan _totalTime;
        /// <summary>
        /// A zero _totalTime means Stop has not run since Start, so elapsed time is computed live.
        /// </summary>
        public TimeSpan TotalTime => _totalTime == TimeSpan.Zero ? DateTime.Now - _startTime : _totalTime;

        private TimeSpan _idleTime;
        public TimeSpan ActiveTime { get { return TotalTime - _idleTime; } }
        public TimeSpan IdleTime { get { return _idleTime; } }

        // Distance currently includes only match time
        private long _mouseDistanceBeforeMatch;
        private long _mouseDistance;
        public long MouseDistance { get { return _mouseDistance; } }


        public void Start(long lastMouseDistance = 0)
        {
            _startTime = DateTime.Now;
            _idleTime = new TimeSpan();
            _totalTime = new TimeSpan();
            _mouseDistance = 0;
            _pressesForKey.Clear();

            _mouseDistanceBeforeMatch = lastMouseDistance;
        }

        public void Stop()
        {
            _totalTime = DateTime.Now - _startTime;
        }

        public void AddIdleTime(TimeSpan idleTime)
        {
            _idleTime += idleTime;
            // Clamping keeps ActiveTime from going negative: with 10 s total and 12 s of idle
            // added, idle becomes 10 s and active 0.
            if (_idleTime > TotalTime)
            {
                _idleTime = TotalTime;
            }
        }

        public void SetMouseDistance(long mouseDistance)
        {
            // Expects a cumulative reading: after Start(1500), SetMouseDistance(1800) gives 300.
            _mouseDistance = mouseDistance - _mouseDistanceBeforeMatch;
        }

        ConcurrentDictionary<string, int> _pressesForKey = new ConcurrentDictionary<string, int>();
        public void AddKey(string i_Key)
        {
            // The first press of a key stores 1; AddOrUpdate keeps concurrent increments from
            // being lost.
            _pressesForKey.AddOrUpdate(i_Key, 1, (key, currentCount) => currentCount + 1);
        }

        public System.Collections.Generic.Dictionary<string, int> GetKeys()
        {
            // Returns a copy, so later presses do not change a dictionary already handed out.
            var resultDictionary = _pressesForKey.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            return resultDictionary;
        }
    }
}
