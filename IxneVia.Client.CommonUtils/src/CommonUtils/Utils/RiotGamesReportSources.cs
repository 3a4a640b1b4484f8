using System.Collections.Generic;

namespace IxneVia.Client.CommonUtils.Utils
{
    /// <summary>
    /// Riot's own client logs, for the Riot games that carry no sources of their own. Other Riot
    /// game providers add the same logs.
    /// </summary>
    public sealed class RiotGamesReportSources : GameReportSourceProvider
    {
        /// <summary>
        /// These ids share the same client log source and have no clean-exit check.
        /// </summary>
        public override IReadOnlyList<int> ClassIds { get; } = new [] { kTeamfightTactics, kTeamfightTacticsPbe, k2XKO, kLegendsOfRuneterra, kRiotClient };

        public const int kTeamfightTactics = 28164, kTeamfightTacticsPbe = 28162, k2XKO = 26840, kLegendsOfRuneterra = 21620, kRiotClient = 28232;

        public override IEnumerable<GameLogSource> GetSources(GameReportContext context)
        {
            yield return RiotClientLogs();
        }

        /// <summary>
        /// This is a shared helper, so the League and VALORANT providers file an identical source
        /// that Resolve drops as a duplicate.
        /// </summary>
        public static GameLogSource RiotClientLogs()
        {
            return new GameLogSource("riot-client-logs",
                    "%LOCALAPPDATA%\\Riot Games\\Riot Client\\Logs", "*") { Recursive = true };
        }
    }
}
