using System;
using System.Linq;
using System.Windows.Input;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Kernel32;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// The session's hot-key bindings (LoginSession.KeyBindingManager): the hot keys by name and
    /// the press and release of each, which the client hands on from the overlay; and the
    /// parsing of a key from its text.
    /// </summary>
    public partial class HotkeyUtils
    {
        public event EventHandler<IxneviaHotKeyEventArgs> HotKeyPressed;

        public event EventHandler<IxneviaHotKeyEventArgs> HotKeyReleased;

        /// <summary>The global hot key of that name, or null.</summary>
        public IxneviaHotKey GetHotKey(string i_Name)
        {
            return ConvertHotkey(LoginSession.Instance.GamesManager.Settings.Hotkeys.FindHotkey(i_Name, null));
        }

        /// <summary>Hands a hot key's press (KeyState Down) or release to the listeners.</summary>
        public void NotifyHotKey(IxneviaHotKeyEventArgs i_Args)
        {
            if (i_Args.KeyState == eKeyState.Down)
            {
                HotKeyPressed?.Invoke(this, i_Args);
            }
            else
            {
                HotKeyReleased?.Invoke(this, i_Args);
            }
        }

        /// <summary>
        /// The key of "Mod+Mod+Key" (its last part): a mouse button or key by its friendly name,
        /// else by its virtual-key name. False, with no key, when it names none.
        /// </summary>
        public static bool TryParseKeyFromString(string i_KeyString, out VirtualKeyCode o_Key)
        {
            o_Key = default(VirtualKeyCode);
            string keyName = i_KeyString?.Split('+').Last().Trim();
            if (string.IsNullOrEmpty(keyName))
            {
                return false;
            }

            foreach (var mouseButton in MouseVirtualKeyCodeToPrettyName)
            {
                if (mouseButton.Value.Equals(keyName, StringComparison.OrdinalIgnoreCase))
                {
                    o_Key = mouseButton.Key;
                    return true;
                }
            }

            if (TryGetKeyByPrettyKeyName(keyName, out Key key) && key != Key.None)
            {
                o_Key = (VirtualKeyCode)KeyInterop.VirtualKeyFromKey(key);
                return true;
            }

            return Enum.TryParse(keyName, true, out o_Key);
        }
    }
}
