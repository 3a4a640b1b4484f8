/*
 * Converts hotkeys between the Hotkey form and the IxneviaHotKey/IxneviaExtensionHotKey form, maps
 * built-in hotkey names and extension-id name suffixes to extension ids, and turns keys, mouse
 * buttons and modifier text into display labels and back. A static constructor fills two lookup
 * tables, key to label and mouse button to label, before any static member runs; PrettyKeyName and
 * TryGetKeyByPrettyKeyName read the first table in opposite directions. The validation methods
 * take an AssignHotkeyObject, turn its modifier flags into ModifierKeys with
 * ConvertHotkeyModifiers and reject combinations by fixed rules, returning an error text. Every
 * member apart from the constructor and finalizer is static.
 */
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.Settings;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Kernel32;
using Ixnevia.ODK.Common.ODKv2API;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace IxneVia.Client.BL.Managers
{
    public partial class HotkeyUtils
    {
        /// <summary>
        /// Keyed by the int value of a WPF Key, so lookups cast the Key to int; values must stay
        /// unique for the reverse lookup to find one key per label.
        /// </summary>
        public static Dictionary<int, string> OWKeysDescriptions;
        /// <summary>
        /// Covers the same three buttons that IsMouseVirtualKey accepts.
        /// </summary>
        public static Dictionary<VirtualKeyCode, string> MouseVirtualKeyCodeToPrettyName;

        private static readonly ILogger _logger;
        /// <summary>
        /// Runs once before first use of the class, so both tables exist before any static method
        /// reads them.
        /// </summary>
        static HotkeyUtils()
        {
            _logger = LogHelper.GetLogger(false);
            InitializeOWKeysDescriptions();
            InitializeMouseVirtualKeyCodeToPrettyName();
        }

        public HotkeyUtils()
        {
            _logger.LogInfo("Initializing HotKeysManager");
        }

        ~HotkeyUtils()
        {
        }

        /// <summary>
        /// Built-in hotkeys become a plain IxneviaHotKey tied to an app id; any other hotkey
        /// becomes a IxneviaExtensionHotKey carrying the requested action type.
        /// </summary>
        public static IxneviaHotKey ConvertHotkey(Hotkey hotkey, eHotKeyActionType actionType = eHotKeyActionType.toggle)
        {
            // A default input yields a default result, so callers can pass an absent hotkey
            // straight through.
            if (hotkey == default(Hotkey))
            {
                return default(IxneviaHotKey);
            }

            IxneviaHotKey owHotkey;
            if (hotkey.IsBuiltin)
            {
                // For built-ins the ExtensionUID is stored as AssociatedAppId, and actionType is
                // not used.
                owHotkey = new IxneviaHotKey { AssociatedAppId = hotkey.ExtensionUID };
            }
            else
            {
                owHotkey = new IxneviaExtensionHotKey { ExtensionUID = hotkey.ExtensionUID, ActionType = actionType};

            }


            // Nullable fields fall back to zero or false through GetValueOrDefault; ShowOnSettings
            // and IsEnabled are set to true whatever the input holds.
            owHotkey.Name = hotkey.Name;
            owHotkey.HotKeyTitle = hotkey.Title;
            owHotkey.VirtualKeyCode = hotkey.VirtualKeyCode.GetValueOrDefault();
            owHotkey.ModifierKeys = hotkey.ModifierKeys.GetValueOrDefault();
            owHotkey.IsPassthrough = hotkey.IsPassThrough.GetValueOrDefault();
            owHotkey.ShowOnSettings = true;
            owHotkey.IsHold = hotkey.IsHold.GetValueOrDefault();
            owHotkey.IsEnabled = true;
            owHotkey.CustomModifier = hotkey.CustomModifier.GetValueOrDefault();
            return owHotkey;
        }

        public static Hotkey ConvertHotkey(IxneviaHotKey owHotkey)
        {
            if (owHotkey == default(IxneviaHotKey))
            {
                return default(Hotkey);
            }

            Hotkey hotkey = new Hotkey();
            // ActionType, ShowOnSettings, IsEnabled and CustomModifier are not carried back, and
            // IsBuiltin is not set, so converting there and back can lose those values.
            if (owHotkey is IxneviaExtensionHotKey)
            {
                var extHotkey = owHotkey as IxneviaExtensionHotKey;
                hotkey.ExtensionUID = extHotkey.ExtensionUID;
            }
            else
            {
                hotkey.ExtensionUID = owHotkey.AssociatedAppId;
            }

            hotkey.Name = owHotkey.Name;
            hotkey.Title = owHotkey.HotKeyTitle;
            hotkey.VirtualKeyCode = owHotkey.VirtualKeyCode;
            hotkey.ModifierKeys = owHotkey.ModifierKeys;
            hotkey.IsPassThrough = owHotkey.IsPassthrough;
            hotkey.IsHold = owHotkey.IsHold;
            return hotkey;
        }

        /// <summary>
        /// We didn't define the app ids for the hotkeys and instead they were listed on the client
        /// this method mimics the old behavior until we switch to define the app id for the built
        /// in hotkeys
        /// </summary>
        public static string GetBuiltInHotkeyExtensionId(IxneviaHotKey hotkey)
        {
            // The fixed name table wins; AssociatedAppId is used only when the name is not one of
            // the listed built-ins.
            string appIdFromHotKeyName = GetBuiltInHotkeyExtensionId(hotkey.Name);
            if (string.IsNullOrEmpty(appIdFromHotKeyName))
            {
                return hotkey.AssociatedAppId;
            }
            return appIdFromHotKeyName;
        }

        /// <summary>
        /// We didn't define the app ids for the hotkeys and instead they were listed on the client
        /// this method mimics the old behavior until we switch to define the app id for the built
        /// in hotkeys
        /// </summary>
        public static string GetBuiltInHotkeyExtensionId(string hotkey)
        {
            // Several hotkey names share one id; any name not listed yields an empty string.
            switch (hotkey)
            {
                case "Show_Hide_Teamspeak_Launcher_Window":
                case "Show_Hide_Teamspeak_Channel_Window":
                case "Show_Hide_Teamspeak_Window":
                    return "jnabojaampcpfclojlbildognlnebnhfhibiielh";
                case "Show_Hide_Browser_Window":
                    return "jgbnfkaeklillfmfafgkodhlcnfdgkmjmjngaaof";
                case "Start_Stop_VideoRecording":
                case "Screen_Shot":
                case "Show_Hide_MediaPlayer_Window":
                case "Show_Hide_MediaRecorder_Window":
                    return "lnhebboianabbebhnpoodokcdcnmikacoeijpjfe";
                default:
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Splits on "_" and looks up the last piece as an extension id. For "Toggle_abc", if "abc"
        /// is a known extension, name becomes "Toggle" (10 - 3 - 1 = 6 characters) and its UID is
        /// returned. When the lookup fails, name stays unchanged and null is returned.
        /// </summary>
        public static string TryExtractHotkeyExtensionId(ref string name)
        {
            string extensionUID = null;
            try
            {
                if (name.Contains("_"))
                {
                    // RemoveEmptyEntries drops empty pieces, so "Toggle_" gives one piece and no
                    // lookup happens.
                    string[] substrings = name.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
                    if (substrings.Count() > 1)
                    {
                        ExtensionData extData = LoginSession.Instance.ExtensionDataManager.GetExtension(substrings[substrings.Length - 1]);
                        if (extData != null)
                        {
                            name = name.Substring(0, name.Length - substrings[substrings.Length - 1].Length - 1);
                            extensionUID = extData.UID;
                        }
                        else
                        {
                            extensionUID = null;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // A null name also ends here, since Contains throws on it; the error is logged and
                // null returned.
                extensionUID = null;
                _logger.LogError("Strip _id suffix from extension hotkey error: ", exc);
            }
            return extensionUID;
        }

        public static string PrettyKeyName(Key i_Key)
        {
            // Keys missing from the table fall back to the enum name, e.g. Key.F5 gives "F5" while
            // Key.Escape gives "Esc".
            string keyString = i_Key.ToString();
            if (OWKeysDescriptions.ContainsKey((int)i_Key))
                keyString = OWKeysDescriptions[(int)i_Key];
            return keyString;
        }

        public static string PrettyMouseButtonName(VirtualKeyCode i_VirtualKey)
        {
            string mouseButtonString = string.Empty;
            if (MouseVirtualKeyCodeToPrettyName.ContainsKey(i_VirtualKey))
            {
                mouseButtonString = MouseVirtualKeyCodeToPrettyName[i_VirtualKey];
            }
            return mouseButtonString;
        }


        public static bool TryGetKeyByPrettyKeyName(string prettyName, out Key o_Key) 
        {            
            // Labels are matched first, ignoring case, so "esc" maps to Key.Escape.
            foreach(int keyInt in OWKeysDescriptions.Keys)
            {  
                if(OWKeysDescriptions[keyInt].Equals(prettyName, StringComparison.OrdinalIgnoreCase))
                {
                    o_Key = (Key)keyInt;
                    return true;
                }
            }

            try
            {
                // Falls back to the enum name ignoring case, e.g. "Escape" or "f5"; Enum.Parse
                // also accepts numeric text.
                o_Key = (Key)Enum.Parse(typeof(Key), prettyName, true);
                return true;
            }
            catch (Exception)
            {
                // Key.None is returned together with false, so callers must check the result
                // instead of the key.
                o_Key = Key.None;
                _logger.LogVerbose(string.Format("Key with Pretty key name '{0}' wasn't found on Key Object, looking at OWKeysDescription", prettyName));
                return false;
            }
        }

        private static void InitializeOWKeysDescriptions()
        {
            OWKeysDescriptions = new Dictionary<int, string>
            {
                { (int)Key.None, "Unassigned" },
                { (int)Key.CapsLock, "CapsLock" },
                { (int)Key.Escape, "Esc" },
                { (int)Key.PrintScreen, "PrintScreen" },
                { (int)Key.D0, "0" },
                { (int)Key.D1, "1" },
                { (int)Key.D2, "2" },
                { (int)Key.D3, "3" },
                { (int)Key.D4, "4" },
                { (int)Key.D5, "5" },
                { (int)Key.D6, "6" },
                { (int)Key.D7, "7" },
                { (int)Key.D8, "8" },
                { (int)Key.D9, "9" },
                { (int)Key.LWin, "LeftWindows" },
                { (int)Key.RWin, "RightWindows" },
                { (int)Key.NumPad0, "Num 0" },
                { (int)Key.NumPad1, "Num 1" },
                { (int)Key.NumPad2, "Num 2" },
                { (int)Key.NumPad3, "Num 3" },
                { (int)Key.NumPad4, "Num 4" },
                { (int)Key.NumPad5, "Num 5" },
                { (int)Key.NumPad6, "Num 6" },
                { (int)Key.NumPad7, "Num 7" },
                { (int)Key.NumPad8, "Num 8" },
                { (int)Key.NumPad9, "Num 9" },
                { (int)Key.Multiply, "Num *" },
                { (int)Key.Add, "Num +" },
                { (int)Key.Subtract, "Num -" },
                { (int)Key.Decimal, "Num ." },
                { (int)Key.Divide, "Num /" },
                { (int)Key.OemSemicolon, ";" },
                { (int)Key.OemPlus, "=" },
                { (int)Key.OemComma, "," },
                { (int)Key.OemMinus, "-" },
                { (int)Key.OemPeriod, "." },
                { (int)Key.OemQuestion, "/" },
                { (int)Key.OemTilde, "`" },
                { (int)Key.OemOpenBrackets, "[" },
                { (int)Key.OemPipe, "RightBackSlash" },
                { (int)Key.OemCloseBrackets, "]" },
                { (int)Key.OemQuotes, "'" },
                { (int)Key.OemBackslash, "LeftBackSlash" }
            };
        }

        private static void InitializeMouseVirtualKeyCodeToPrettyName()
        {
            MouseVirtualKeyCodeToPrettyName = new Dictionary<VirtualKeyCode, string>
            {
                { VirtualKeyCode.VK_MBUTTON, "MButton" },
                { VirtualKeyCode.VK_XBUTTON1, "XButton1" },
                { VirtualKeyCode.VK_XBUTTON2, "XButton2" }
            };
        }

        public static ModifierKeys ParseModifiersFromString(string modifiersString)
        {
            ModifierKeys modifiers;
            // The success flag is dropped; on a parse failure the result is ModifierKeys.None.
            TryParseModifiersFromString(modifiersString, out modifiers);
            return modifiers;
        }

        public static VirtualKeyCode ParseKeyFromString(string keyString)
        {
            VirtualKeyCode key;
            TryParseKeyFromString(keyString, out key);
            return key;
        }

        public static bool TryParseModifiersFromString(string modifersString, out ModifierKeys modifiers)
        {
            // The last "+"-separated label is the key and is skipped by the loop bound.
            // "Ctrl+Shift+K" gives Control | Shift; "K" alone leaves the loop empty and returns
            // None with true.
            var labels = modifersString.Split('+');

            modifiers = ModifierKeys.None;
            for (var index = 0; index < labels.Length - 1; index++)
            {
                var label = labels[index];
                if (label.Equals("ctrl", StringComparison.OrdinalIgnoreCase))
                {
                    // ModifierKeys has no "Ctrl" member, so the short form is renamed before
                    // parsing.
                    label = "Control";
                }

                try
                {
                    modifiers |= (ModifierKeys)Enum.Parse(typeof(ModifierKeys), label, true);
                }
                catch
                {
                    // Any unknown label discards the modifiers already collected, e.g.
                    // "Ctrl+Foo+K" gives None with false.
                    modifiers = ModifierKeys.None;
                    return false;
                }
            }

            return true;
        }

        public static ModifierKeys ConvertHotkeyModifiers(HotkeyModifiers modifiers)
        {
            ModifierKeys result = ModifierKeys.None;
            // A null object means no modifiers.
            if (modifiers == null)
            {
                return result;
            }

            // Each flag counts only when it has a value that is true; null and false are treated
            // alike. Windows-key modifiers are never produced here.
            if (modifiers.alt.HasValue)
            {
                if (modifiers.alt.Value)
                {
                    result = result | ModifierKeys.Alt;
                }
            }

            if (modifiers.ctrl.HasValue)
            {
                if (modifiers.ctrl.Value)
                {
                    result = result | ModifierKeys.Control;
                }
            }

            if (modifiers.shift.HasValue)
            {
                if (modifiers.shift.Value)
                {
                    result = result | ModifierKeys.Shift;
                }
            }

            return result;
        }

        public static bool IsMouseVirtualKey(VirtualKeyCode virtualKey)
        {
            switch (virtualKey)
            {
                case VirtualKeyCode.VK_MBUTTON:
                case VirtualKeyCode.VK_XBUTTON1:
                case VirtualKeyCode.VK_XBUTTON2:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsValidMouseHotkey(AssignHotkeyObject hotkey, out string error)
        {      
            error = string.Empty;

            var hotkeyVirtualKey = (VirtualKeyCode)hotkey.virtualKey;

            // Only the middle button needs a modifier; XButton1 and XButton2 are accepted alone.
            if (hotkeyVirtualKey == VirtualKeyCode.VK_MBUTTON &&
                HotkeyUtils.ConvertHotkeyModifiers(hotkey.modifiers) == ModifierKeys.None)
            {
                error = "Mouse middle button hotkey must have modifiers set";
                return false;
            }
            return true;
        }
        public static bool IsValidKeyboardHotkey(AssignHotkeyObject hotkey, bool isPassThrough, out string error)
        {
            error = string.Empty;
            // The virtual-key code is mapped to a WPF Key so the Key-based rules below apply.
            Key hotkeyKey = KeyInterop.KeyFromVirtualKey(hotkey.virtualKey);
            ModifierKeys hotkeyModifiers = ConvertHotkeyModifiers(hotkey.modifiers);

            // The checks run in order and the first failure decides the error text. Key.None with
            // no modifiers passes every check.
            if (IsKeyPureModifier(hotkeyKey))
            {
                error = "Modifier(s) without key not allowed";
                return false;
            }

            if (hotkeyKey == Key.None && hotkeyModifiers != ModifierKeys.None)
            {
                error = "Key can be none only if modifier is none";
                return false;
            }

            // A passthrough hotkey may be a bare Escape.
            if (hotkeyModifiers == ModifierKeys.None && hotkeyKey == Key.Escape && !isPassThrough)
            {
                error = "Escape is not a valid key";
                return false;
            }

            // Rejects Shift when neither Control nor Alt is held and the key produces text, e.g.
            // Shift+A is rejected, while Ctrl+Shift+A and Shift+F1 are allowed.
            if ((hotkeyModifiers & ModifierKeys.Shift) != 0 &&
                             (hotkeyModifiers & ModifierKeys.Control) == 0 &&
                             (hotkeyModifiers & ModifierKeys.Alt) == 0 &&
                             IsKeyTextRelated(hotkeyKey))
            {
                error = "Shift + alphanumeric hotkeys are not allowed";
                return false;
            }

            return true;
        }

        public static bool IsKeyPureModifier(Key key)
        {
            // The Windows keys and the Apps key count as modifiers here, so they cannot be a
            // hotkey's main key.
            Key[] pureModifierKeys = new[]
            {
                Key.LeftAlt,Key.RightAlt, Key.LeftCtrl,Key.RightCtrl, Key.LeftShift,Key.RightShift, Key.LWin,Key.RWin, Key.Apps
            };

            return pureModifierKeys.Contains(key);
        } 

        public static bool IsKeyTextRelated(Key key)
        {
            Key[] textRelatedKeys = new[]
            {
                Key.Oem2, Key.Oem7, Key.Oem4, Key.OemPlus, Key.Oem6, Key.OemMinus, Key.Oem102, Key.DeadCharProcessed,
                Key.Decimal, Key.Oem1, Key.Oem3, Key.OemPeriod, Key.OemComma,
                Key.Oem5, Key.Oem7, Key.Divide, Key.Multiply, Key.Add, Key.Subtract
            };

            // Letters, top-row digits and numpad digits are contiguous ranges in the WPF Key enum,
            // so range checks cover them; punctuation and numpad operators are listed in the
            // array.
            if ((key >= Key.A && key <= Key.Z) || (key >= Key.D0 && key <= Key.D9) || (key >= Key.NumPad0 && key <= Key.NumPad9))
                return true;

            return textRelatedKeys.Contains(key);
        } 
    }
}
