/*
 * Holds optional sound options for the Sounds category, of which only Volume is checked.
 */
using Newtonsoft.Json;

namespace IxneVia.BL.Interfaces.Settings
{
    public class SoundsSettings : SettingsContainer
    {
        [JsonProperty("playbackDevice", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string PlaybackDevice { get; set; }

        [JsonProperty("volume", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? Volume { get; set; }

        [JsonProperty("playSkinEffects", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool? PlaySkinEffects { get; set; }

        [JsonProperty("playSkinSpeech", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool? PlaySkinSpeech { get; set; }

        public SoundsSettings() : base(Category.Sounds)
        {
        }

        public override bool Validate()
        {
            // Null means not set and passes; otherwise the value must be 0 to 100 inclusive. A
            // value of 101 or -1 fails without adding anything to Errors.
            return this.Volume == null || (this.Volume >= 0 && this.Volume <= 100);
        }
    }
}
