/*
 * Wraps a System.Threading.Timer that calls OnTimer every IntervalMilli milliseconds after a start
 * delay, creating the timer lazily on the first start or stop. When AllowReentrant is false, a
 * tick that arrives while a previous handler run is still going is dropped, not queued, using a
 * counter guarded by locking the instance.
 */
using System;
using System.Threading;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    public class ExtendedTimer : IDisposable
    {
        public EventHandler OnTimer { get; set; } = null;
        public bool AllowReentrant { get; set; } = true;
        public int IntervalMilli { get; set; } = 1000;
        private Timer m_Timer = null;
        /// <summary>
        /// Number of handler runs now in progress; it can exceed one only when AllowReentrant is
        /// true.
        /// </summary>
        private int m_InAction = 0;

        /// <summary>
        /// Double-checked creation under the instance lock; the new timer stays unscheduled until
        /// Change is called.
        /// </summary>
        private void ensureTimer()
        {
            if (m_Timer == null)
            {
                TimerCallback timerCallback = callback;
                lock (this)
                {
                    if (m_Timer == null)
                    {
                        m_Timer = new Timer(timerCallback);
                    }
                }
            }
        }
        private void callback(object i_state)
        {
            // The handler is copied once so a concurrent change cannot null it between the check
            // and the call.
            EventHandler onTimer = OnTimer;
            if (onTimer == null)
            {
                return;
            }

            lock (this)
            {
                if (m_InAction > 0 && AllowReentrant == false)
                {
                    return;
                }

                ++m_InAction;
            }
            try
            {
                onTimer(this, EventArgs.Empty);
            }
            finally
            {
                // Decrementing in finally means a throwing handler does not block later ticks when
                // reentry is disallowed.
                lock (this)
                {
                    --m_InAction;
                }
            }
        }
        public ExtendedTimer()
        {

        }
        ~ExtendedTimer()
        {
            Dispose(false);
        }
        public void RestartIn(int i_WithinMilli = -1)
        {
            Stop();
            StartIn(i_WithinMilli);
        }
        /// <summary>
        /// -1 means the first delay is IntervalMilli: with the default 1000, StartIn() fires after
        /// 1000 ms and StartIn(200) after 200 ms, both then every 1000 ms.
        /// </summary>
        public void StartIn(int i_WithinMilli = -1)
        {
            ensureTimer();
            lock (this)
            {
                m_Timer.Change(i_WithinMilli == -1 ? IntervalMilli : i_WithinMilli, IntervalMilli);
            }
        }

        public void StartNow()
        {
            StartIn(0);
        }

        public void Stop()
        {
            ensureTimer();
            lock (this)
            {
                m_Timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }
        private bool m_Disposed = false;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only an explicit Dispose releases the timer; the finalizer path just marks the object
        /// disposed.
        /// </summary>
        private void Dispose(bool i_Disposing)
        {
            if (m_Disposed)
                return;

            if (i_Disposing)
            {
                if (m_Timer != null)
                {
                    m_Timer.Dispose();
                }
                m_Timer = null;
            }
            m_Disposed = true;
        }
    }
}
