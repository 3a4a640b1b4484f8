/*
 * Describes one entry of the hotkeys map, in which only the title key is required.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace IxneVia.Client.BL.ODKAdapters
{
    public class HotKeysSettings
    {
        [JsonProperty("title", Required = Required.Always)]
        public string Title { get; set; }
        
        /// <summary>
        /// Populate handling makes a missing "default" key assign the DefaultValue, null, during
        /// deserialization.
        /// </summary>
        [JsonProperty("default", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(null)]
        public string DefaultHotkeyPrettyName { get; set; }
        
        [JsonProperty("action-type")]
        [DefaultValue(eHotKeyActionType.toggle)]
        public eHotKeyActionType ActionType { get; set; }
        
        [JsonProperty("passthrough")]
        [DefaultValue(false)]
        public bool IsPassthrough { get; set; }
        
        [JsonProperty("hold")]
        [DefaultValue(false)]
        public bool IsHold { get; set; }
        
        [JsonProperty("custom_modifier_key", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(null)]
        public string CustomModifier { get; set; }
        
        /// <summary>
        /// The game_ids key is optional; when it is absent, GameIDs stays null.
        /// </summary>
        [JsonProperty("game_ids")]
        public int[] GameIDs { get; set; }
    }
}
