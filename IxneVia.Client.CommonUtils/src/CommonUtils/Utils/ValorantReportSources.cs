using System;
using System.Collections.Generic;

namespace IxneVia.Client.CommonUtils.Utils
{
    /// <summary>
    /// VALORANT and its PBE split.
    /// </summary>
    public sealed class ValorantReportSources : GameReportSourceProvider
    {
        /// <summary>
        /// Both ids read the same fixed log path, so the PBE and live builds share one session log.
        /// </summary>
        public override IReadOnlyList<int> ClassIds { get; } = new [] { kClassId, kPbeClassId };

        public const int kClassId = 21640;
        public const int kPbeClassId = 22904;

        /// <summary>
        /// The game's session log.
        /// </summary>
        public const string kGameLog = "%LOCALAPPDATA%\\VALORANT\\Saved\\Logs\\ShooterGame.log";

        /// <summary>
        /// Logged when the game closes itself after requesting a Riot Client repair.
        /// </summary>
        public const string kRepairRequested = "Riot Client repair successfully requested. Crashing.";

        /// <summary>
        /// Logged when the game closes because Vanguard needs a reboot.
        /// </summary>
        public const string kVanguardNeedsReboot = "Marking Platform Faulted for Reason: VanguardNeedsReboot";

        /// <summary>
        /// How much of the session log's end to search for <see cref="kVanguardNeedsReboot"/>.
        /// </summary>
        public const int kVanguardTailBytes = 4 * 1024 * 1024;

        public override IEnumerable<GameLogSource> GetSources(GameReportContext context)
        {
            foreach (var source in GameReportSourceProvider.UnrealEngineSaved("valorant", "%LOCALAPPDATA%\\VALORANT\\Saved"))
                yield return source;

            yield return RiotGamesReportSources.RiotClientLogs();
        }

        /// <summary>
        /// Clean when this session's game log ends with <see cref="kRepairRequested"/>, or holds
        /// <see cref="kVanguardNeedsReboot"/> within its last <see cref="kVanguardTailBytes"/>.
        /// </summary>
        public override bool ExitedCleanly(GameReportContext context, DateTime sessionStartUtc)
        {
            var gameLog = context.Expand(kGameLog);

            // A log this session did not write says nothing either way.
            if (!SessionLog.WrittenSince(gameLog, sessionStartUtc))
                return false;

            // Only the default 4 KiB tail is searched for the repair marker, while the reboot
            // marker is searched in the last 4 MiB.
            return SessionLog.EndsWith(gameLog, kRepairRequested)
                   || SessionLog.EndsWith(gameLog, kVanguardNeedsReboot, kVanguardTailBytes);
        }
    }
}
