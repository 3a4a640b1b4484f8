/*
 * Settings category keys and hotkey action kinds. Each category except All carries a DB key
 * string; Hotkeys is obsolete, merged into GamesOverlay. Custom is an alias of custom.
 */
using System;

namespace IxneVia.BL.Interfaces.Settings
{
    public enum Category
    {
        All,
        [DBKey("games_overlay")]
        GamesOverlay,
        [DBKey("general")]
        General,
        [DBKey("capture")]
        Capture,
        [DBKey("sounds")]
        Sounds,
        [Obsolete("Merged with GamesOverlay category")]
        [DBKey("hotkeys")]
        Hotkeys,
        [DBKey("language")]
        Language,
        [DBKey("privacy")]
        Privacy,
        [DBKey("dynamic")]
        Dynamic
    }

    public enum HotKeyActionType
    {
        toggle,
        custom,
        Custom = custom
    }
}
