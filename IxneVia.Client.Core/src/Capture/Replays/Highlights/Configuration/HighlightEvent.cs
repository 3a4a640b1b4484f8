using Newtonsoft.Json;
using Ixnevia.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace IxneVia.Client.Core.Capture.Replays.Highlights.Configuration
{
    /// <summary>
    /// Complex timing file - used to avoid default/regular timing on different events
    /// </summary>
    public class HighlightEvent
    {
        /// <summary>
        /// GEP feature (what we need to match in order to get this event
        /// </summary>
        /// <remarks>Overwritable by the GeP names flow ("parse")</remarks>
        public string ID { get; set; }

        /// <summary>
        /// GEP feature (what we need to match in order to get this event
        /// </summary>
        [JsonProperty("feature")]
        public string GEPEventFeature { get; set; }

        /// <summary>
        /// GEP event name (numnerous events can have the same trigger
        /// </summary>
        [JsonProperty("name")]
        public string GEPEventName { get; set; }

        /// <summary>
        /// GEP event data as a string (we have some events from GEP that passes the data as a string.
        /// </summary>
        [JsonProperty("event_data")]
        public string GEPEventData { get; set; }

        /// <summary>
        /// Default timing to be used in case no specific timing is associated with an extra data
        /// </summary>
        [JsonProperty("timing")]
        public Timing DefaultTiming { get; set; }

        /// <summary>
        /// incase this event is a shadow don't notify
        /// </summary>
        [JsonProperty("is_shadow")]
        public bool Shadow { get; set; }


        /// <summary>
        /// For some games we mostly use the info updates and event's data
        /// </summary>
        [JsonProperty("info")]
        public ODKv2API.OdkV2GameEventsInfo GEPUpdateInfo { get; set; }



        /// <summary>
        /// Extra data in form of highlights that we recognize and supports (differnetiate from GEP)
        /// </summary>
        [JsonProperty("data")]
        public Dictionary<string, HighlightEventData> Data { get; private set; }

        /// <summary>
        /// Some events indicates that a match ended
        /// e.g. in some cases kill_feed/match_over are the same event
        /// (Good example is LOL where they send same event for both, so we need to tell a real match end to the service
        /// Hence we use this flag to mark that match has ended
        /// </summary>
        [JsonProperty("trigger_match_end")]
        public bool TiggerMatchEnd { get; private set; }


        /// <summary>
        /// Indicate the system about the challange that the time sinse the events wont be presented in case clips sent too close to each other
        /// Hence we will elongate (continue recording) after we record... number of seconds, to ensure we have the bulk of the clip to be recorded
        /// </summary>
        [JsonProperty("reset_timer")]
        public bool ResetTimer { get; private set; }

        /// <summary>
        /// Decoratro for parsing the feature once loaded
        /// This is done so we can use the outer ID as the overriden value for events without a name
        /// The generic presentation in the configuration is:
        /// "something": {} // something is the "feature" ID
        /// "something2": { "name": "special" } // something2 is the "feature" which can have multiple names though
        /// </summary>
        /// <param name="feature"></param>
        public void Parse(string feature, Timing defaultTiming)
        {
            // The dictionary key always overwrites ID, even if one was set before.
            ID = feature;


            // Missing feature and name both default to the key, so an empty {} entry matches the
            // event (key, key).
            if (string.IsNullOrEmpty(GEPEventFeature))
            {
                GEPEventFeature = feature;
            }
            if (string.IsNullOrEmpty(GEPEventName))
            {
                GEPEventName = feature;
            }


            if (!(Data is null))
            {
                // A data entry with no name reports its own dictionary key.
                Data.ForEach(x =>
                {
                    if (string.IsNullOrEmpty(x.Value.Name))
                    {
                        x.Value.Name = x.Key;
                    }
                });
            }

            // Game timing fills in only where the event has none of its own.
            if (!(defaultTiming is null) && DefaultTiming is null)
            {
                DefaultTiming = defaultTiming;
            }
        }
    }
}
