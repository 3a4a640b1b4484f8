using System;
using System.Diagnostics;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    /// <summary>
    /// A point in time on the process's monotonic clock (Stopwatch), unaffected by changes of the
    /// wall clock. The difference of two tokens is the time between them.
    /// </summary>
    public sealed class TimingToken : IComparable<TimingToken>
    {
        internal TimingToken(long i_StopwatchTicks)
        {
            StopwatchTicks = i_StopwatchTicks;
        }

        public long StopwatchTicks { get; }

        /// <summary>The token itself, for callers that hold it as <c>TimingToken?</c>.</summary>
        public TimingToken Value => this;

        public static TimeSpan operator -(TimingToken i_Later, TimingToken i_Earlier)
        {
            return TimeSpan.FromSeconds((i_Later.StopwatchTicks - i_Earlier.StopwatchTicks) / (double)Stopwatch.Frequency);
        }

        public int CompareTo(TimingToken i_Other)
        {
            return i_Other == null ? 1 : StopwatchTicks.CompareTo(i_Other.StopwatchTicks);
        }

        public override string ToString()
        {
            return TimeSpan.FromSeconds(StopwatchTicks / (double)Stopwatch.Frequency).ToString();
        }
    }

    /// <summary>
    /// Hands out TimingTokens for now.
    /// </summary>
    public class TimingManager
    {
        public TimingToken CurrentTime => new TimingToken(Stopwatch.GetTimestamp());
    }
}
