/*
 * Keeps process-wide, thread-safe tallies of fetch outcomes in one static array, with a slot for
 * each ePinnedFetchOutcome value indexed by its numeric value. Record increments a slot, Snapshot
 * and HasAnything read the slots, and Reset clears them.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace IxneVia.Client.CommonUtils.Web.Pinning
{
    public static class PinnedDeliveryStats
    {
        private static readonly long[] s_Counts = new long[Enum.GetValues(typeof(ePinnedFetchOutcome)).Length];

        public static void Record(ePinnedFetchOutcome outcome)
        {
            var i = (int)outcome;
            // A value outside 0..count-1, such as a cast integer the enum does not declare, is
            // dropped with no effect.
            if (i < 0 || i >= s_Counts.Length)
            {
                return;
            }
            Interlocked.Increment(ref s_Counts[i]);
        }

        public static Dictionary<string, string> Snapshot()
        {
            var result = new Dictionary<string, string>();
            foreach (ePinnedFetchOutcome outcome in Enum.GetValues(typeof(ePinnedFetchOutcome)))
            {
                var count = Interlocked.Read(ref s_Counts[(int)outcome]);
                // Zero counters are left out, so an empty dictionary means nothing was recorded.
                if (count > 0)
                {
                    result[outcome.ToString()] = count.ToString();
                }
            }
            return result;
        }

        public static bool HasAnything()
        {
            for (var i = 0; i < s_Counts.Length; i++)
            {
                if (Interlocked.Read(ref s_Counts[i]) > 0)
                {
                    return true;
                }
            }
            return false;
        }

        public static void Reset()
        {
            for (var i = 0; i < s_Counts.Length; i++)
            {
                // Slots are cleared one at a time, so a concurrent Record may land just before or
                // just after its slot is zeroed.
                Interlocked.Exchange(ref s_Counts[i], 0);
            }
        }
    }
}
