/*
 * Holds two optional strings for the Privacy category, both left out of the JSON when null, and
 * accepts any values.
 */
using Newtonsoft.Json;

namespace IxneVia.BL.Interfaces.Settings
{
    public class PrivacySettings : SettingsContainer
    {
        [JsonProperty("cmp", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Cmp { get; set; }

        [JsonProperty("ac", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string AC { get; set; }

        public PrivacySettings() : base(Category.Privacy)
        {
        }

        public override bool Validate()
        {
            return true;
        }
    }
}
