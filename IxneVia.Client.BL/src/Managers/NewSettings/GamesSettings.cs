using System.Collections.Generic;
using Newtonsoft.Json;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.BL.Interfaces.Settings;

namespace IxneVia.Client.BL.Managers.NewSettings
{
    /// <summary>
    /// The games category: the settings of each game by its class id, and the global hotkeys.
    /// </summary>
    public class GamesSettings : SettingsContainer
    {
        [JsonProperty("games")]
        public Dictionary<int, GameSettings> Games { get; set; }

        [JsonProperty("hotkeys")]
        public List<Hotkey> Hotkeys { get; set; }

        public GamesSettings() : base(Category.GamesOverlay)
        {
        }

        public override bool Validate()
        {
            foreach (Hotkey hotkey in Hotkeys ?? new List<Hotkey>())
            {
                hotkey.Validate();
                Errors.AddRange(hotkey.Errors);
            }
            return Errors.Count == 0;
        }
    }

    /// <summary>
    /// Settings of a category the client does not know (Category.Dynamic): free values under the
    /// category's own key.
    /// </summary>
    public class DynamicSettings : SettingsContainer
    {
        public DynamicSettings() : base(Category.Dynamic)
        {
        }

        [JsonExtensionData]
        public Dictionary<string, object> Values { get; set; } = new Dictionary<string, object>();

        public override bool Validate()
        {
            return true;
        }
    }
}
