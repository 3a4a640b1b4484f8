/*
 * Declares hotkey lookup by name and extension id, the global hotkey list, and set, removed and
 * changed events.
 */
using System;
using System.Collections.Generic;
using IxneVia.BL.Interfaces.Settings;

namespace IxneVia.Client.BL.Managers
{
    public interface IGamesSettingsManagerHotkeys
    {
        Hotkey FindHotkey(string name, string extensionId);
        List<Hotkey> GetGlobalHotkeys();
        event Action<int?, Hotkey> HotkeySet;
        event Action<Hotkey> HotkeyRemoved;
        event Action<int?, Hotkey> HotkeyChanged;
    }
}
