/*
 * Holds the hotkeys category as a name-to-Hotkey map and validates every entry, gathering each
 * hotkey's errors into this container's own Errors list.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace IxneVia.BL.Interfaces.Settings
{
    public class HotkeySettings : SettingsContainer
    {
        [JsonProperty("hotkeys", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Dictionary<string, Hotkey> Hotkeys { get; set; }

        public HotkeySettings() : base(Category.Hotkeys)
        {
        }

        public override bool Validate()
        {
            if (this.Hotkeys == null)
            {
                // A missing map is the only failure that stops at once; the message shows the
                // expected JSON shape.
                this.Errors.Add("Must set the hotkeys property. e.g. { hotkeys: { Control_Overlay: { enabled: true } } }");
                return false;
            }

            // Every entry is validated even after one fails, so Errors collects the messages from
            // all hotkeys.
            foreach (var keyHotkeyPair in this.Hotkeys)
            {
                keyHotkeyPair.Value.Validate();
                this.Errors.AddRange(keyHotkeyPair.Value.Errors);
            }

            return this.Errors.Count == 0;
        }
    }
}
