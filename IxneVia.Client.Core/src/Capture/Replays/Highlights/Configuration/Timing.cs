/*
 * Holds three integer timing values read from JSON and can copy itself, so a caller can change the
 * copy without altering the original.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace IxneVia.Client.Core.Capture.Replays.Highlights.Configuration
{
    public class Timing
    {
        [JsonProperty("past")]
        public int Past { get; set; }
        [JsonProperty("future")]
        public int Future { get; set; }
        /// <summary>
        /// With Populate, JSON that lacks "pending" still sets Pending to its DefaultValue of 0.
        /// </summary>
        [JsonProperty("pending", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(0)]
        public int Pending { get; set; }

        public Timing Clone()
        {
            return new Timing
            {
                Past = Past,
                Future = Future,
                Pending = Pending,
            };
        }
    }
}
