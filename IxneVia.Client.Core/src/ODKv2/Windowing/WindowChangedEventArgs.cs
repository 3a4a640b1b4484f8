/*
 * Carries the data of a window state change, and its JsonProperty attributes fix the snake_case
 * keys used when it is serialized. Each state comes as a new and previous pair, plus extended
 * forms, along with the window id, window name and app id.
 */
using Newtonsoft.Json;
using System;

namespace IxneVia.Client.Core.ODKv2.Windowing
{
    public class WindowChangedEventArgs : EventArgs
    {
        [JsonProperty("window_id")]
        public string Id { get; set; }

        [JsonProperty("window_state")]
        public string NewState { get; set; }

        [JsonProperty("window_previous_state")]
        public string PreviousState { get; set; }

        [JsonProperty("window_state_ex")]
        public string NewStateEx { get; set; }

        [JsonProperty("window_previous_state_ex")]
        public string PreviousStateEx { get; set; }

        [JsonProperty("app_id")]
        public string AppId { get; set; }

        [JsonProperty("window_name")]
        public string Name { get; set; }
    }
}
