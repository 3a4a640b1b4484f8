using System;
using System.Threading;

namespace IxneVia.Client.CommonUtils.Utils
{
    /// <summary>
    /// A timer that keeps to the wall clock across sleep and hibernation: its due time is a point
    /// in UTC time, checked at most every k_CheckInterval, so a timer whose time passed while the
    /// machine slept fires right after it wakes. With a zero or negative period it fires once.
    /// </summary>
    public sealed class SleepAwareTimer : IDisposable
    {
        private static readonly TimeSpan k_CheckInterval = TimeSpan.FromSeconds(5);

        private readonly TimerCallback m_Callback;
        private readonly object m_State;
        private readonly TimeSpan m_Period;
        private readonly object m_Sync = new object();
        private Timer m_Timer;
        private DateTime m_DueUtc;

        public SleepAwareTimer(TimerCallback i_Callback, object i_State, TimeSpan i_DueTime, TimeSpan i_Period)
        {
            m_Callback = i_Callback ?? throw new ArgumentNullException(nameof(i_Callback));
            m_State = i_State;
            m_Period = i_Period;
            m_DueUtc = DateTime.UtcNow + (i_DueTime < TimeSpan.Zero ? TimeSpan.Zero : i_DueTime);
            m_Timer = new Timer(onCheck, null, Timeout.Infinite, Timeout.Infinite);
            schedule();
        }

        private void schedule()
        {
            lock (m_Sync)
            {
                if (m_Timer == null)
                {
                    return;
                }
                TimeSpan remaining = m_DueUtc - DateTime.UtcNow;
                if (remaining < TimeSpan.Zero)
                {
                    remaining = TimeSpan.Zero;
                }
                m_Timer.Change(remaining < k_CheckInterval ? remaining : k_CheckInterval, Timeout.InfiniteTimeSpan);
            }
        }

        private void onCheck(object i_Ignored)
        {
            bool fire;
            lock (m_Sync)
            {
                if (m_Timer == null)
                {
                    return;
                }
                DateTime now = DateTime.UtcNow;
                fire = now >= m_DueUtc;
                if (fire)
                {
                    if (m_Period <= TimeSpan.Zero)
                    {
                        m_Timer.Dispose();
                        m_Timer = null;
                    }
                    else
                    {
                        m_DueUtc = now + m_Period;
                    }
                }
            }

            if (fire)
            {
                m_Callback(m_State);
            }
            schedule();
        }

        public void Dispose()
        {
            lock (m_Sync)
            {
                m_Timer?.Dispose();
                m_Timer = null;
            }
        }
    }
}
