/*
 * Shared string constants that name game-event features, info keys and event names. Match end
 * appears under two spellings, matchEnd and match_end, and each has its own constant.
 */
namespace IxneVia.Client.Core.GEPUtils
{
    public sealed class Constants
    {
        public const string kMatchInfo = "match_info";
        public const string kMatchFeature = "match";
        public const string kAnnouncerFeature = "announcer";
        public const string kMatchPseudoIdKey = "pseudo_match_id";
        public const string kMatchEndEvent1 = "matchEnd";
        public const string kMatchEndEvent2 = "match_end";
        public const string kMatchStart = "match_start";
        public const string kKillEvent = "kill";
        public const string kMatchStateFeature = "matchState";
        public const string kCountersFeature = "counters";
        public const string kPerformanceCategory = "performance";
        public const string kPingInfoKey = "ping";
    }
}
