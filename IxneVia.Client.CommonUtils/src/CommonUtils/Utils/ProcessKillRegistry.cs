using System;
using System.Linq;
using System.Collections.Concurrent;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.CommonUtils.Utils
{
    /// <summary>
    /// In-memory registry of recent process kill requests and the source that requested each of them.
    /// </summary>
    public static class ProcessKillRegistry
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
    
        private static readonly ConcurrentDictionary<int, KillRecord> s_Kills =
            new ConcurrentDictionary<int, KillRecord>();
    
        private const int k_EntryLifetimeSeconds = 120;

        private const int k_MaxEntries = 256;
    
        /// <summary>
        /// Record that the caller wants to kill this <paramref name="pid"/>
        /// </summary>
        public static void RecordKill(int pid, string source)
        {
            try
            {
                // Pid 0 is never recorded, so GetKiller also short-circuits it to null.
                if (pid == 0)
                {
                    return;
                }

                // Pruning runs before the insert, so the count can briefly reach k_MaxEntries
                // before the next call trims it.
                Prune();
                
                var record = new KillRecord
                {
                    ProcessId = pid,
                    Source    = string.IsNullOrEmpty(source) ? "unknown" : source,
                    When      = DateTime.UtcNow
                };

                // Last writer wins: a second request for the same pid replaces the earlier source
                // and restarts its two-minute lifetime.
                s_Kills[pid] = record;
                s_Logger.LogWarning($"Killing process {pid} - requested by '{record.Source}'");
            }
            catch (Exception)
            {
                // non-essential codepath
            }
        }
    
        /// Look up kill annotations. Returns null when no recent kill was recorded for <paramref name="pid"/>.
        /// Thread safety note: every read is guarded by a try catch block.
        public static KillRecord GetKiller(int pid)
        {
            try
            {
                if (pid == 0)
                {
                    return null;
                }

                if (!s_Kills.TryGetValue(pid, out var record) || record == null)
                {
                    return null;
                }

                // Expired entries are removed lazily on lookup as well as in Prune.
                if (IsExpired(record))
                {
                    s_Kills.TryRemove(pid, out _);
                    return null;
                }

                return record;
            }
            catch (Exception)
            {
                return null;
            }
        }
    
        private static bool IsExpired(KillRecord record)
        {
            // Strictly greater than 120 seconds, so an entry exactly 120 seconds old still counts
            // as live.
            return (DateTime.UtcNow - record.When).TotalSeconds > k_EntryLifetimeSeconds;
        }
        
        /// <summary>
        /// Remove stale entries, entries accumulate if callers don't use the killer data.
        /// When the registry is full, the older half of the entries is dropped.
        /// </summary>
        /// Thread safety note: multiple threads may execute this function, hence the entire body is protected by a try catch clause.
        private static void Prune()
        {
            try
            {
                if (s_Kills.Count < k_MaxEntries)
                {
                    // Iterates a snapshot so concurrent adds or removals cannot invalidate the
                    // enumeration.
                    foreach (var pair in s_Kills.ToArray())
                    {
                        if (IsExpired(pair.Value))
                        {
                            s_Kills.TryRemove(pair.Key, out _);
                        }
                    }

                    return;
                }

                // Registry is full, so expired entries are not scanned; the oldest half by When
                // goes instead, e.g. 256 entries drop the 128 oldest.
                var toRemove = s_Kills.ToArray()
                                      .OrderBy(pair => pair.Value.When)
                                      .Take(s_Kills.Count / 2);
            
                foreach (var pair in toRemove)
                {
                    s_Kills.TryRemove(pair.Key, out _);
                }
            }
            catch (Exception)
            {
                // Non-essential codepath
            }
        }
    
        public class KillRecord
        {
            public int      ProcessId { get; set; }
            public string   Source    { get; set; }
            public DateTime When      { get; set; }

            public override string ToString()
            {
                // Matches the "unknown" fallback RecordKill uses for a null or empty source.
                return Source ?? "unknown";
            }
        }
    }
}
