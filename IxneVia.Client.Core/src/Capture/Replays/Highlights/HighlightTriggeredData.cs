using System;
using IxneVia.Client.Core.Capture.Replays.Highlights.Configuration;

namespace IxneVia.Client.Core.Capture.Replays.Highlights
{
    /// <summary>
    /// Data structure holds all the information that is sent when triggering from the game.
    /// For todays implementation the only comming event is OnGameHighlight
    /// </summary>
    public class HighlightTriggeredData
    {
        /// <summary>
        /// hold the requested timing (from the configuration file)
        /// </summary>
        public Timing RecordingTiming { get; set; }

        /// <summary>
        /// The data that the event/info holds as written in configuration file.
        /// For unknown event this could be a very generic name (such as kill etc.)
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// Internal Feature name (not the GEP feature name as written in GEP documentation) as written in configuration file.
        /// This could also be a very generic name (e.g. kill) but in the case where a feature has a special data attribute
        /// (such as HS or headshot for LOL like games)
        /// this will be the name of the main feature.
        /// </summary>
        public string FeatureName { get; set; }

        /// <summary>
        /// Should reset the time scince start of recording to ensure the full clip is reported
        /// </summary>
        public bool ResetTimer { get; set; }


        /// <summary>
        /// Event's timestamp according to machine time
        /// </summary>
        public DateTime UTCTime { get; set; }

        /// <summary>
        /// Formats the event for logs; a missing timing prints as a future of 0 rather than
        /// throwing.
        /// </summary>
        public override string ToString()
        {
            // The null-conditional keeps logging working when RecordingTiming was never set, which
            // LOL announcer events can produce if the config has no timing.
            return $"[name: {FeatureName}, data: {Data} future: {RecordingTiming?.Future ?? 0}]";
        }
    }
}
