/*
 * Carries one encoder's description: its names, whether it is enabled and valid, the presets and
 * rate controls it offers, its engine ids, and an optional well-known error plus a vendor error
 * text.
 */
using System.Collections.Generic;

namespace IxneVia.Client.BL.OverlayAdapters
{
    public class EncoderData
    {
        public string name { get; set; }
        public string display_name { get; set; }
        public bool enabled { get; set; }
        public string[] presets { get; set; }
        public string[] rateControls { get; set; }
        /// <summary>The engine's id of the encoder.</summary>
        public string type { get; set; }
        /// <summary>Older engine ids of the same encoder.</summary>
        public HashSet<string> obsOldTyps { get; set; }
        public bool valid { get; set; }
        public ODKv2API.WellKnownEncoderErrors? error_description { get; set; }
        public string vendor_error { get; set; }
    }
}
