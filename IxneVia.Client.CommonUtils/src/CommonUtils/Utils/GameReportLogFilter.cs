using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace IxneVia.Client.CommonUtils.Utils
{   
    /// <summary>
    /// Decides which client log files belong to *this* game launch.
    ///
    /// A file is kept when its last write falls inside the session window and, for game logs named
    /// after a process, when that process is the one that crashed.
    /// </summary>
    public static class GameReportLogFilter
    {
        /// <summary>
        /// How far before the injection the session window starts.
        /// </summary>
        public static readonly TimeSpan kInjectionMargin = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Smallest window we ever take, so a recent injection still yields a usable session.
        /// </summary>
        public static readonly TimeSpan kMinimumWindow = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Largest window we take. Keeps the collected input bounded when a game stays open for a
        /// long time.
        /// </summary>
        public static readonly TimeSpan kMaximumWindow = TimeSpan.FromHours(12);

        /// <summary>
        /// Tolerated forward clock skew. Files stamped later than this are ignored rather than trusted.
        /// </summary>
        public static readonly TimeSpan kFutureSlack = TimeSpan.FromMinutes(5);

        // Game logs: <owner>_<yyyy-MM-dd>_<HH-mm-ss>.Game.html|log and <owner>_<yyyy-MM-dd>_<HH-mm-ss>.Game.overlay.html|log
        private static readonly Regex kGameLogName = new Regex(
            @"^(?<owner>.+)_\d+-\d+-\d+_\d+-\d+-\d+\.Game(\.overlay)?\.(html|log)$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        // Out of process overlay documents belong to the overlay host, not to the game itself.
        private static readonly Regex kOverlayOwner = new Regex(
            @"^ow-overlay_(?<exe>.+)_(?<pid>\d+)$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        // Family name of the client's Trace_*.log files.
        private const string kTraceFamily = "Trace";

        /// <summary>
        /// Matched against the whole owner part of a game log name, ignoring case; the entry that
        /// matches is returned as the family.
        /// </summary>
        private static readonly string[] kClientGameLogOwners =
        {
            "Ixnevia", "IxneviaHelper", "IxneviaHelper64", "IxneviaAgent",
        };

        /// <summary>
        /// Returns the Client family for a known consumable log file, otherwise null.
        /// </summary>
        public static string GetClientLogFamily(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;

            // Trace logs are checked before the game log pattern, so every Trace_*.log file forms
            // one family whatever follows the prefix.
            if (fileName.StartsWith("Trace_", StringComparison.OrdinalIgnoreCase)
                && fileName.EndsWith(".log", StringComparison.OrdinalIgnoreCase))
            {
                return kTraceFamily;
            }

            var gameLog = kGameLogName.Match(fileName);
            if (!gameLog.Success)
                return null;

            // The owner group is greedy, so for "a_b_2024-1-2_3-4-5.Game.log" it takes "a_b", not
            // "a".
            var owner = gameLog.Groups["owner"].Value;
            foreach (var family in kClientGameLogOwners)
            {
                if (string.Equals(owner, family, StringComparison.OrdinalIgnoreCase))
                    return family;
            }

            return null;
        }

        /// <summary>
        /// Returns the newest file per Client family. Files of no known family and files stamped
        /// too far in the future are left out.
        /// </summary>
        public static HashSet<string> GetNewestClientLogs(
            IEnumerable<KeyValuePair<string, DateTime>> filesLastWriteUtc,
            DateTime nowUtc)
        {
            var newestByFamily =
                new Dictionary<string, KeyValuePair<string, DateTime>>(StringComparer.OrdinalIgnoreCase);

            foreach (var file in filesLastWriteUtc)
            {
                var family = GetClientLogFamily(file.Key);
                // Future-stamped files are dropped before the comparison, so a skewed clock cannot
                // push out the real newest file of its family.
                if (family == null || file.Value > nowUtc + kFutureSlack)
                    continue;

                KeyValuePair<string, DateTime> current;
                // Only strictly newer files replace the current one, so on equal timestamps the
                // first one enumerated wins.
                if (!newestByFamily.TryGetValue(family, out current) || file.Value > current.Value)
                    newestByFamily[family] = file;
            }

            var kept = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var file in newestByFamily.Values)
                kept.Add(file.Key);
            return kept;
        }

        /// <summary>
        /// Start of the session window for a crash at <paramref name="nowUtc"/> with a known
        /// injection time, clamped to a sane range.
        /// </summary>
        public static DateTime GetWindowStartUtc(DateTime injectionTimeUtc, DateTime nowUtc)
        {
            // Example: injection at 10:00 with a crash at 10:03 gives 9:59, which is later than
            // 9:58 (now minus five minutes), so the start moves back to 9:58.
            var start = injectionTimeUtc - kInjectionMargin;

            var tooShort = nowUtc - kMinimumWindow;
            var tooLong = nowUtc - kMaximumWindow;

            // The minimum clamp runs first and the maximum second, so if the two ever disagreed
            // the twelve-hour bound would win.
            if (start > tooShort)
                start = tooShort;
            // An injection 20 hours ago with a crash now starts the window 12 hours ago, not 20
            // hours and 1 minute ago.
            if (start < tooLong)
                start = tooLong;

            return start;
        }

        /// <summary>
        /// True when the file was written during this session and, for game logs named after a
        /// process, by the specific game process rather than any game with the same executable name.
        /// </summary>
        public static bool ShouldInclude(string fileName, DateTime lastWriteTimeUtc,
                                         DateTime windowStartUtc, DateTime nowUtc,
                                         string gameExeName, uint gameProcessId)
        {
            // Both ends are inclusive: a file written exactly at the window start or at now plus
            // the slack is kept.
            if (lastWriteTimeUtc < windowStartUtc)
                return false;
            if (lastWriteTimeUtc > nowUtc + kFutureSlack)
                return false;

            return IsLogOfProcess(fileName, gameExeName, gameProcessId);
        }

        /// <summary>
        /// True unless the name identifies a log owned by a process other than the one that crashed.
        /// </summary>
        public static bool IsLogOfProcess(string fileName, string gameExeName, uint gameProcessId)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;

            var match = kGameLogName.Match(fileName);
            // Names outside the game log pattern, such as Trace logs, carry no process, so the
            // time window alone decides them.
            if (!match.Success)
                return true;

            var owner = match.Groups["owner"].Value;

            // Logs of the client's own processes are not tied to one game.
            if (owner.StartsWith("Ixnevia", StringComparison.OrdinalIgnoreCase))
                return true;

            // Without an executable name no owner can be ruled out, so every game log is kept.
            if (string.IsNullOrEmpty(gameExeName))
                return true;

            var overlayMatch = kOverlayOwner.Match(owner);
            if (overlayMatch.Success)
            {
                uint pid;
                // An overlay document must match both the executable and the process id; a
                // different instance of the same game is left out.
                return string.Equals(overlayMatch.Groups["exe"].Value, gameExeName, StringComparison.OrdinalIgnoreCase)
                       && uint.TryParse(overlayMatch.Groups["pid"].Value, out pid)
                       && pid == gameProcessId;
            }

            // Plain game logs carry no process id, so here any process with the same executable
            // name matches.
            return string.Equals(owner, gameExeName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
