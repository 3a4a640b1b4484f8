/*
 * Holds a skin manifest's component names and game list; after deserialization, ParseData turns
 * the component names into flags on a new SkinComponents object, which Components then exposes.
 */
using System;
using System.Collections.Generic;
using IxneVia.BL.Interfaces.Service;
using IxneVia.Client.BL.Skins.Framework;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace IxneVia.Client.BL.ODKAdapters
{
    public class SkinSettings
    {
        /// <summary>
        /// Null until ParseData runs, since it is not read from JSON.
        /// </summary>
        [JsonIgnore]
        public SkinComponents Components { get; set; }

        [JsonIgnore]
        public List<SkinComponentsEnum> ComponentEnums { get; set; }
        /// <summary>
        /// Raw names from the manifest, matched against six known values in ParseData.
        /// </summary>
        [JsonProperty("components", Required = Required.Always)]
        public List<string> ComponentsStrings { get; set; }

        /// <summary>
        /// Kept as given; ParseData does not read it.
        /// </summary>
        [JsonProperty("games", Required = Required.Always)]
        public List<string> Games { get; set; }

        /// <summary>
        /// The context argument is not used; only ComponentsStrings is read.
        /// </summary>
        public void ParseData(StreamingContext i_Context)
        {
            // Each call starts from a fresh object, so flags set by an earlier call are dropped,
            // and repeated names just set the same flag again. For example, ["Dock", "fps",
            // "dock"] gives HasDock and HasFps only.
            Components = new SkinComponents();

            // Matching ignores case, and unknown strings are skipped. A null list throws here,
            // though the "components" key is required at deserialization.
            foreach (var value in ComponentsStrings)
            {
                if (string.Equals(value, "dock", StringComparison.OrdinalIgnoreCase))
                {
                    Components.HasDock = true;
                }
                else if (string.Equals(value, "sounds", StringComparison.OrdinalIgnoreCase))
                {
                    Components.HasSounds = true;
                }
                else if (string.Equals(value, "cursor", StringComparison.OrdinalIgnoreCase))
                {
                    // "cursor" sets the same flag as "colors"; there is no separate cursor flag in
                    // this mapping.
                    Components.HasColors = true;
                }
                else if (string.Equals(value, "fps", StringComparison.OrdinalIgnoreCase))
                {
                    Components.HasFps = true;
                }
                else if (string.Equals(value, "windows", StringComparison.OrdinalIgnoreCase))
                {
                    Components.HasWindows = true;
                }
                else if (string.Equals(value, "colors", StringComparison.OrdinalIgnoreCase))
                {
                    Components.HasColors = true;
                }
            }
        }
    }
}
