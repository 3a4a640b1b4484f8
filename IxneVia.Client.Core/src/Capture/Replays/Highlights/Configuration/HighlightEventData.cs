using Newtonsoft.Json;

namespace IxneVia.Client.Core.Capture.Replays.Highlights.Configuration
{
    /// <summary>
    /// Additional highlihgts data, passed as Dictionary inside the config file
    /// </summary>
    public class HighlightEventData
    {
        /// <summary>
        /// Indicate the system about the challange that the time sinse the events wont be presented in case clips sent too close to each other
        /// Hence we will elongate (continue recording) after we record... number of seconds, to ensure we have the bulk of the clip to be recorded
        /// </summary>
        [JsonProperty("reset_timer")]
        public bool ResetTimer { get; private set; }
        /// <summary>
        /// May be null, in which case the event's default timing is used.
        /// </summary>
        [JsonProperty("timing")]
        public Timing Timing { get; set; }

        /// <summary>
        /// Name of the current data, an option to set the event data name, this will report to the trigger the value written here
        /// and won't send the original value passed to Inbox GEP via the IxneVia API.
        /// 
        /// To be used in events that sends a number of different value/data
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// incase this event is a shadow don't notify
        /// </summary>
        [JsonProperty("is_shadow")]
        public bool Shadow { get; set; }
    }
}
