using System;
using System.Collections.Generic;

namespace IxneVia.Client.CommonUtils.Utils
{
    /// <summary>
    /// Runs an action at most once per interval for one key, e.g. to report a repeated error once:
    /// UniqueAction.Unique().By("Report").By(error).OnceInA(UniqueAction.Interval.Never).Execute(report).
    /// The key is made of the By parts; Never means once for the life of the process.
    /// </summary>
    public class UniqueAction
    {
        public enum Interval
        {
            Minute,
            Hour,
            Day,
            Never
        }

        private static readonly Dictionary<string, DateTime> s_LastRuns = new Dictionary<string, DateTime>();

        private readonly List<string> m_KeyParts = new List<string>();
        private Interval m_Interval = Interval.Never;

        private UniqueAction()
        {
        }

        public static UniqueAction Unique()
        {
            return new UniqueAction();
        }

        public UniqueAction By(object i_KeyPart)
        {
            m_KeyParts.Add(i_KeyPart?.ToString() ?? string.Empty);
            return this;
        }

        public UniqueAction OnceInA(Interval i_Interval)
        {
            m_Interval = i_Interval;
            return this;
        }

        /// <summary>True when the action ran; false when it ran for this key within the interval.</summary>
        public bool Execute(Action i_Action)
        {
            string key = string.Join("\u001f", m_KeyParts);
            DateTime now = DateTime.UtcNow;
            lock (s_LastRuns)
            {
                if (s_LastRuns.TryGetValue(key, out DateTime lastRun) &&
                    (m_Interval == Interval.Never || now - lastRun < length(m_Interval)))
                {
                    return false;
                }
                s_LastRuns[key] = now;
            }
            i_Action();
            return true;
        }

        private static TimeSpan length(Interval i_Interval)
        {
            switch (i_Interval)
            {
                case Interval.Minute:
                    return TimeSpan.FromMinutes(1);
                case Interval.Hour:
                    return TimeSpan.FromHours(1);
                default:
                    return TimeSpan.FromDays(1);
            }
        }
    }
}
