/*
 * Represents one hotkey binding, a virtual key plus WPF modifier flags tied to an extension UID
 * and a name, read from and written to JSON. Validate runs a fixed chain of checks: both halves
 * present together, a defined key code, allowed modifiers, then mouse or keyboard combination
 * rules, all appending to the inherited Errors list. SetPrettyName builds display text from the
 * current binding through GetPrettyKeyName and the PrettyKeyNames table, and stores it in
 * PrettyName. BindingEqual, OriginEqual and Equals compare bindings and owners, treating None with
 * VK_UNASSIGNED as an empty binding that never matches.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxneVia.BL.Interfaces.ODKv2.AppSettings;
using IxneVia.Kernel32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
// Setting.Key (the setting's name) hides the WPF Key enum inside this class.
using WpfKey = System.Windows.Input.Key;

namespace IxneVia.BL.Interfaces.Settings
{
    [Serializable]
    public class Hotkey : Setting
    {
        [JsonProperty("name", DefaultValueHandling = DefaultValueHandling.Populate)]
        public string Name { get; set; } // The hotkey name

        [JsonProperty("title", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Title { get; set; } // The hotkey title

        /// <summary>
        /// Nullable: a missing code means no key is bound, and Validate requires it to be set
        /// together with ModifierKeys.
        /// </summary>
        [JsonProperty("virtualKeycode", DefaultValueHandling = DefaultValueHandling.Populate)]
        public VirtualKeyCode? VirtualKeyCode { get; set; } // The hotkey binding key

        [JsonProperty("modifierKeys", DefaultValueHandling = DefaultValueHandling.Populate)]
        public ModifierKeys? ModifierKeys { get; set; } // The hotkey binding modifiers

        [JsonProperty("extension-uid", DefaultValueHandling = DefaultValueHandling.Populate)]
        public string ExtensionUID { get; set; } // The Ixnevia developer extension UID

        /// <summary>
        /// Ignore leaves these nullable flags out of the serialized JSON while they are null, so
        /// only flags that were set are written.
        /// </summary>
        [JsonProperty("isPassthrough", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool? IsPassThrough { get; set; }

        [JsonProperty("preventModifier", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool? PreventModifier { get; set; }

        [JsonProperty("shouldBlock", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool? ShouldBlock { get; set; }

        [JsonProperty("hold", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool? IsHold { get; set; }

        /// <summary>
        /// The private setter means only SetPrettyName fills it. It stays null until that is
        /// called, and it is written under the JSON key binding.
        /// </summary>
        [JsonProperty("binding", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string PrettyName { get; private set; } // The displayed hotkey name

        [JsonProperty("customModifierKeyCode", DefaultValueHandling = DefaultValueHandling.Populate)]
        public VirtualKeyCode? CustomModifier { get; set; } // Custom modifier (only will contain LeftAlt and/or LeftShift and/or all mouse keys.)

        [JsonProperty("action-type", DefaultValueHandling = DefaultValueHandling.Populate)]
        public HotKeyActionType ActionType { get; set; }

        [JsonProperty("game_ids")]
        public int[] GameIDs { get; set; } // When IDs are passed, this game could override the bind ONLY for these games

        /// <summary>
        /// True for bindings with no extension UID, the "Ixnevia" UID, or one of the listed
        /// extension UIDs; every other UID counts as external.
        /// </summary>
        [JsonIgnore]
        public bool IsBuiltin
        {
            get
            {
                if (string.IsNullOrEmpty(ExtensionUID) || ExtensionUID == "Ixnevia")
                {
                    return true;
                }

                // Temporary workaround until we have an internal identifier
                if (ExtensionUID == "jnabojaampcpfclojlbildognlnebnhfhibiielh" ||   // staging react
                    ExtensionUID == "lnhebboianabbebhnpoodokcdcnmikacoeijpjfe" ||   // development angular
                    ExtensionUID == "jgbnfkaeklillfmfafgkodhlcnfdgkmjmjngaaof"      // production

                    )
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Passes a null key to Setting, so Key is null for every hotkey, while Errors still starts
        /// as an empty list.
        /// </summary>
        public Hotkey() : base(null)
        {
        }

        /// <summary>
        /// Mouse entries are keyed by negated virtual-key code and keyboard entries by WPF Key value,
        /// in one table, so a mouse entry never shares a key with a Key value.
        /// </summary>
        private static readonly ReadOnlyDictionary<int, string> PrettyKeyNames = new ReadOnlyDictionary<int, string>(new Dictionary<int, string>
        {
            [(int)WpfKey.None] = "Unassigned",
            [-(int)IxneVia.Kernel32.VirtualKeyCode.VK_MBUTTON] = "MButton",
            [-(int)IxneVia.Kernel32.VirtualKeyCode.VK_XBUTTON1] = "XButton1",
            [-(int)IxneVia.Kernel32.VirtualKeyCode.VK_XBUTTON2] = "XButton2",
            [(int)WpfKey.CapsLock] = "CapsLock",
            [(int)WpfKey.Escape] = "Esc",
            [(int)WpfKey.PrintScreen] = "PrintScreen",
            [(int)WpfKey.D0] = "0",
            [(int)WpfKey.D1] = "1",
            [(int)WpfKey.D2] = "2",
            [(int)WpfKey.D3] = "3",
            [(int)WpfKey.D4] = "4",
            [(int)WpfKey.D5] = "5",
            [(int)WpfKey.D6] = "6",
            [(int)WpfKey.D7] = "7",
            [(int)WpfKey.D8] = "8",
            [(int)WpfKey.D9] = "9",
            [(int)WpfKey.LWin] = "LeftWindows",
            [(int)WpfKey.RWin] = "RightWindows",
            [(int)WpfKey.NumPad0] = "Num 0",
            [(int)WpfKey.NumPad1] = "Num 1",
            [(int)WpfKey.NumPad2] = "Num 2",
            [(int)WpfKey.NumPad3] = "Num 3",
            [(int)WpfKey.NumPad4] = "Num 4",
            [(int)WpfKey.NumPad5] = "Num 5",
            [(int)WpfKey.NumPad6] = "Num 6",
            [(int)WpfKey.NumPad7] = "Num 7",
            [(int)WpfKey.NumPad8] = "Num 8",
            [(int)WpfKey.NumPad9] = "Num 9",
            [(int)WpfKey.Multiply] = "Num *",
            [(int)WpfKey.Add] = "Num +",
            [(int)WpfKey.Subtract] = "Num -",
            [(int)WpfKey.Decimal] = "Num .",
            [(int)WpfKey.Divide] = "Num /",
            [(int)WpfKey.Oem1] = ";",
            [(int)WpfKey.OemPlus] = "=",
            [(int)WpfKey.OemComma] = ",",
            [(int)WpfKey.OemMinus] = "-",
            [(int)WpfKey.OemPeriod] = ".",
            [(int)WpfKey.Oem2] = "/",
            [(int)WpfKey.Oem3] = "`",
            [(int)WpfKey.Oem4] = "[",
            [(int)WpfKey.Oem5] = "RightBackSlash",
            [(int)WpfKey.Oem6] = "]",
            [(int)WpfKey.Oem7] = "'",
            [(int)WpfKey.Oem102] = "LeftBackSlash",
        });

        /// <summary>
        /// MemberwiseClone copies fields shallowly, so the clone shares the GameIDs array and the
        /// Errors list with the original.
        /// </summary>
        public Hotkey Clone()
        {
            return MemberwiseClone() as Hotkey;
        }

        public void SetPrettyName()
        {
            string result = string.Empty;
            string modifiers = string.Empty;
            string keyName = GetPrettyKeyName();

            // Modifiers are shown only when a key code is set. A null ModifierKeys prints as an
            // empty string, so it adds no prefix.
            if (VirtualKeyCode.HasValue && ModifierKeys != System.Windows.Input.ModifierKeys.None)
            {
                // Flags print as "Control, Shift". Replacing the space gives "Control,+Shift", and
                // dropping the comma gives "Control+Shift".
                modifiers = ModifierKeys.ToString().Replace(' ', '+').Replace(",", "");
            }

            result = modifiers + (string.IsNullOrEmpty(modifiers) ? "" : "+") + keyName;
            // Example: Control|Shift with the A key gives "Control+Shift+A", which this line
            // shortens to "Ctrl+Shift+A". With no modifiers the result is just the key name.
            result = result.Replace("Control", "Ctrl");
            PrettyName = result;
        }

        private string GetPrettyKeyName()
        {
            WpfKey key = WpfKey.None;

            // No key code maps to the Key.None entry, "Unassigned".
            if (VirtualKeyCode.HasValue == false)
            {
                return PrettyKeyNames[(int)key];
            }

            // Mouse buttons have no WPF Key, so they are looked up by their negated code.
            // IsMouseVirtualKey matches exactly the three mouse entries in the table, so the
            // indexer finds them.
            if (IsMouseVirtualKey())
            {
                return PrettyKeyNames[-(int)VirtualKeyCode.Value];
            }

            // Keys missing from the table fall back to the WPF enum name; for example, Key.F5
            // prints "F5". The ContainsKey check avoids a KeyNotFoundException from the indexer.
            key = KeyInterop.KeyFromVirtualKey((int)VirtualKeyCode.Value);
            if (PrettyKeyNames.ContainsKey((int)key) == false)
            {
                return key.ToString();
            }

            return PrettyKeyNames[(int)key];
        }

        /// <summary>
        /// Sets the exact pair that IsUnassigned and BindingEqual treat as an empty binding.
        /// </summary>
        public void SetUnassigned()
        {
            ModifierKeys = System.Windows.Input.ModifierKeys.None;
            VirtualKeyCode = IxneVia.Kernel32.VirtualKeyCode.VK_UNASSIGNED;
        }

        /// <summary>
        /// True when either half is missing, or when the pair is None with VK_UNASSIGNED. A binding
        /// with only one half set therefore counts as unassigned.
        /// </summary>
        public bool IsUnassigned => !(ModifierKeys.HasValue && VirtualKeyCode.HasValue) || (ModifierKeys == System.Windows.Input.ModifierKeys.None && VirtualKeyCode == IxneVia.Kernel32.VirtualKeyCode.VK_UNASSIGNED);

        public override bool Validate()
        {
            // Each check below appends its own message and none of them returns early, so one call
            // can record several errors.
            if ((ModifierKeys.HasValue && !VirtualKeyCode.HasValue) ||
                (VirtualKeyCode.HasValue && !ModifierKeys.HasValue))
            {
                Errors.Add("modifiers and virtualKeyCode must be provided together");
            }

            if (VirtualKeyCode.HasValue)
            {
                /// Win miss'ing in kernel32.VirtualKeyCode
                if (Enum.IsDefined(typeof(IxneVia.Kernel32.VirtualKeyCode), VirtualKeyCode.Value) == false)
                {
                    Errors.Add("Invalid keycode received");
                }
            }

            if (ModifierKeys.HasValue)
            {
                // Prevent using the win key
                bool isValidModifier = (ModifierKeys.Value.HasFlag(System.Windows.Input.ModifierKeys.Control) ||
                                        ModifierKeys.Value.HasFlag(System.Windows.Input.ModifierKeys.Shift) ||
                                        ModifierKeys.Value.HasFlag(System.Windows.Input.ModifierKeys.Alt) ||
                                        ModifierKeys.Value.HasFlag(System.Windows.Input.ModifierKeys.None));

                // Any combination that contains the Windows flag is rejected, even alongside
                // Control, Shift or Alt.
                if (ModifierKeys.Value.HasFlag(System.Windows.Input.ModifierKeys.Windows) || !isValidModifier)
                {
                    Errors.Add("Invalid modifier(s) received");
                }
            }

            CheckInvalidKeyCombinations();

            // Errors is not cleared at the start, so entries from earlier calls on this instance
            // also count against the result.
            return Errors.Count == 0;
        }

        private void CheckInvalidKeyCombinations()
        {
            // Both halves are needed because IsMouseVirtualKey reads VirtualKeyCode.Value, which
            // throws when empty. A missing half has already been reported earlier in Validate.
            if (!VirtualKeyCode.HasValue || !ModifierKeys.HasValue)
            {
                return;
            }

            if (IsMouseVirtualKey())
            {
                ValidateMouseHotkeyCombinations();
            }
            else
            {
                ValidateKeyboardHotkeyCombinations();
            }
        }

        private void ValidateMouseHotkeyCombinations()
        {
            // Cannot do middle button if requested without modifiers
            if (VirtualKeyCode.Value == IxneVia.Kernel32.VirtualKeyCode.VK_MBUTTON &&
                ModifierKeys == System.Windows.Input.ModifierKeys.None)
            {
                Errors.Add("Mouse middle button must have modifiers");
            }
        }

        private bool IsMouseVirtualKey()
        {
            var keyCode = VirtualKeyCode.Value;
            return keyCode == IxneVia.Kernel32.VirtualKeyCode.VK_MBUTTON ||
                   keyCode == IxneVia.Kernel32.VirtualKeyCode.VK_XBUTTON1 ||
                   keyCode == IxneVia.Kernel32.VirtualKeyCode.VK_XBUTTON2;
        }

        private void ValidateKeyboardHotkeyCombinations()
        {
            // The rules below work on the WPF Key obtained from the virtual key through
            // KeyInterop.
            var key = KeyInterop.KeyFromVirtualKey((int)VirtualKeyCode.Value);

            // A modifier, Windows or Apps key cannot be the main key; for example, LeftCtrl as the
            // key with Control as the modifier is rejected.
            if (IsKeyPureModifer(key))
            {
                Errors.Add("Modifier(s) without key not allowed");
            }

            // Key.None with Control fails this rule, while None with no modifiers passes it.
            if (key == WpfKey.None && ModifierKeys != System.Windows.Input.ModifierKeys.None)
            {
                Errors.Add("Key can be none only if modifier is none");
            }

            // Escape alone is rejected, but Ctrl+Esc passes.
            if (ModifierKeys == System.Windows.Input.ModifierKeys.None && key == WpfKey.Escape)
            {
                Errors.Add("Escape is not a valid key");
            }

            // This is an exact match on Shift alone: Shift+A fails, while Ctrl+Shift+A and
            // Shift+F5 pass.
            if (ModifierKeys == System.Windows.Input.ModifierKeys.Shift && IsKeyTextRelated(key))
            {
                Errors.Add("Shift + alphanumeric hotkeys are not allowed");
            }
        }


        private static bool IsKeyPureModifer(WpfKey key) => new[] { WpfKey.LeftAlt, WpfKey.RightAlt, WpfKey.LeftCtrl, WpfKey.RightCtrl, WpfKey.LeftShift, WpfKey.RightShift, WpfKey.LWin, WpfKey.RWin, WpfKey.Apps }.Contains(key);

        private static bool IsKeyTextRelated(WpfKey key)
        {
            WpfKey[] textKeys = { WpfKey.Oem2, WpfKey.Oem7, WpfKey.Oem4, WpfKey.OemPlus, WpfKey.Oem6, WpfKey.OemMinus, WpfKey.Oem102, WpfKey.DeadCharProcessed, WpfKey.Decimal, WpfKey.Oem1, WpfKey.Oem3, WpfKey.OemPeriod, WpfKey.OemComma, WpfKey.Oem5, WpfKey.Oem7, WpfKey.Divide, WpfKey.Multiply, WpfKey.Add, WpfKey.Subtract };

            // Letters, top-row digits and numpad digits are checked by ranges, since each group is
            // contiguous in the Key enum. Punctuation and numpad operators come from textKeys.
            if ((key >= WpfKey.A && key <= WpfKey.Z) || (key >= WpfKey.D0 && key <= WpfKey.D9) || (key >= WpfKey.NumPad0 && key <= WpfKey.NumPad9))
            {
                return true;
            }

            return textKeys.Contains(key);
        }

        public bool BindingEqual(Hotkey other)
        {
            // A side without both halves has no binding to compare, so it never matches.
            if (other == null ||
                other.ModifierKeys == null ||
                other.VirtualKeyCode == null)
            {
                return false;
            }

            return BindingEqual(other.ModifierKeys.Value, other.VirtualKeyCode.Value);
        }

        public bool BindingEqual(ModifierKeys modifiers, VirtualKeyCode keyCode)
        {
            // Cannot match empty (NONE / UNASSIGNED) hotkeys
            if (modifiers == System.Windows.Input.ModifierKeys.None && keyCode == IxneVia.Kernel32.VirtualKeyCode.VK_UNASSIGNED)
            {
                return false;
            }

            if (this.ModifierKeys == System.Windows.Input.ModifierKeys.None && this.VirtualKeyCode == IxneVia.Kernel32.VirtualKeyCode.VK_UNASSIGNED)
            {
                return false;
            }

            // These are nullable comparisons, so if this hotkey lacks ModifierKeys or
            // VirtualKeyCode the result is false.
            return modifiers == this.ModifierKeys && keyCode == this.VirtualKeyCode;
        }

        public bool OriginEqual(Hotkey other)
        {
            if (other == null)
            {
                return false;
            }

            return this.OriginEqual(other.ExtensionUID, other.Name);
        }

        public bool OriginEqual(string uid, string name)
        {
            // A nameless hotkey has no origin. UIDs compare by string equality, so two null UIDs
            // match.
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            return uid == ExtensionUID && name == Name;
        }

        public bool Equals(Hotkey other)
        {
            if (other == null)
            {
                return false;
            }

            // The origin must match. The binding must also match, or both sides must be
            // unassigned, because BindingEqual rejects empty pairs.
            return this.OriginEqual(other) && (this.BindingEqual(other) || this.IsUnassigned && other.IsUnassigned);
        }
    }
}
