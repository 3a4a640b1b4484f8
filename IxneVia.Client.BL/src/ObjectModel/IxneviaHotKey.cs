/*
 * Models a configurable hotkey: a virtual key plus WPF modifier flags, optionally tied to an
 * extension app, with an action to run when triggered. UpdateKeyAndModifier strips a modifier flag
 * that duplicates the key itself and notifies PrettyName, while the plain setters store raw values
 * without notification. IsAssociatedAppInstalledAndEnabled, backed by the login session's
 * extension manager, gates both settings visibility and action execution. IxneviaExtensionHotKey
 * looks up its category from its extension, and the two EventArgs types carry a triggered hotkey
 * with its key state, or a candidate combination that handlers may flag as ignored.
 */
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Kernel32;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace IxneVia.Client.BL.ObjectModel
{
    /// <summary>
    /// <see cref="IxneviaHotKey"/>
    /// </summary>
    [Serializable()]
    public class IxneviaHotKey : IUniqueObject, INotifyPropertyChanged
    {
        #region Data Members

        private bool m_IsEnabled;
        /// <summary>
        /// VK_NONE here, together with ModifierKeys.None, is what IsUnassigned treats as no
        /// binding.
        /// </summary>
        private VirtualKeyCode m_VirtualKeyCode = VirtualKeyCode.VK_NONE;
        private ModifierKeys m_ModifierKeys;
        private VirtualKeyCode m_CustomModifier;
        public bool ShouldBlock = false;
        public eHotKeyBindingScope HotKeyBindingScope;
        /// <summary>
        /// Null or empty means the hotkey belongs to no extension, and
        /// IsAssociatedAppInstalledAndEnabled then returns true.
        /// </summary>
        public string AssociatedAppId = null;

        #endregion

        #region Constructor

        // default C'tor
        public IxneviaHotKey()
        {
            Name = "None";
            VirtualKeyCode = VirtualKeyCode.VK_NONE;
            ModifierKeys = ModifierKeys.None;
            Ordinal = int.MaxValue;
            IsEnabled = true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Converts the stored virtual key through KeyInterop. Virtual keys with no WPF mapping
        /// come back as Key.None.
        /// </summary>
        public Key WinKey
        {
            get
            {
                return KeyInterop.KeyFromVirtualKey((int)VirtualKeyCode);
            }
        }

        public void UpgradeFromPreviousSettings(IxneviaHotKey i_DefaultHotkey)
        {
        }

        public string PrettyName
        {
            get
            {
                string keyString = string.Empty;
                string modifierString = string.Empty;
                string finalString = string.Empty;

                // Mouse buttons have no WPF Key equivalent, so they take a separate naming path;
                // every other key goes through the WPF Key conversion first.
                if (HotkeyUtils.IsMouseVirtualKey(VirtualKeyCode))
                {
                    keyString = HotkeyUtils.PrettyMouseButtonName(VirtualKeyCode);
                }
                else
                {
                    keyString = HotkeyUtils.PrettyKeyName(KeyInterop.KeyFromVirtualKey((int)VirtualKeyCode));
                }

                if (ModifierKeys != ModifierKeys.None)
                {
                    // Flags ToString gives a value such as "Control, Shift". Replacing spaces
                    // gives "Control,+Shift", and removing commas gives "Control+Shift".
                    modifierString = ModifierKeys.ToString().Replace(' ', '+').Replace(",","");
                }

                // A plus sign is added only when there are modifiers. For example, Control|Shift
                // with a key named "S" gives "Control+Shift+S".
                finalString = modifierString + ((modifierString == string.Empty) ? "" : "+") + keyString;

                // The replacement runs over the whole string, including the key name, so
                // "Control+Shift+S" becomes "Ctrl+Shift+S".
                return finalString.Replace("Control", "Ctrl");
            }
        }

        /// <summary>
        /// Runs the stored key and modifiers back through UpdateKeyAndModifier, so values set
        /// through the plain setters are cleaned and PrettyName is notified. It returns the same
        /// instance for chaining.
        /// </summary>
        public IxneviaHotKey UpdateKeyAndModifierAndReturnThis()
        {
            UpdateKeyAndModifier(VirtualKeyCode, ModifierKeys);                
            return this;
        }

        /// <summary>
        /// When the key is itself Alt, Ctrl or Shift (either side), the matching flag is removed.
        /// For example, key LeftCtrl with Control|Shift yields Shift. The Windows flag and all
        /// other keys pass through unchanged.
        /// </summary>
        public static ModifierKeys GetCleanModifiers(VirtualKeyCode i_Key, ModifierKeys i_Modifiers)
        {
            ModifierKeys actualModifiers = i_Modifiers;
            if (actualModifiers != ModifierKeys.None)
            {

                // currently, the application doesn't suport key's bitches (self combinations)
                switch (KeyInterop.KeyFromVirtualKey((int)i_Key))
                {
                    case System.Windows.Input.Key.LeftAlt:
                    case System.Windows.Input.Key.RightAlt:
                        actualModifiers &= ~ModifierKeys.Alt;
                        break;
                    case System.Windows.Input.Key.LeftCtrl:
                    case System.Windows.Input.Key.RightCtrl:
                        actualModifiers &= ~ModifierKeys.Control;
                        break;
                    case System.Windows.Input.Key.LeftShift:
                    case System.Windows.Input.Key.RightShift:
                        actualModifiers &= ~ModifierKeys.Shift;
                        break;
                }
            }
            return actualModifiers;
        }

        public void UpdateKeyAndModifier(VirtualKeyCode i_Key, ModifierKeys i_Modifiers)
        {
            // Modifiers are cleaned against the new key, not the previously stored one, before
            // both fields are replaced.
            m_ModifierKeys = GetCleanModifiers(i_Key, i_Modifiers);
            m_VirtualKeyCode = i_Key;
            onPropertyChanged(new PropertyChangedEventArgs("PrettyName"));
        }

        public string Name { get; set; }

        public bool IsEnabled
        {
            get { return m_IsEnabled; }
            set
            {
                if (m_IsEnabled == value)
                {
                    return;
                }

                m_IsEnabled = value;
            }
        }

        /// <summary>
        /// CustomModifier is not considered. A hotkey with only a custom modifier and no key still
        /// counts as unassigned.
        /// </summary>
        public bool IsUnassigned
        {
            get
            {
                return m_ModifierKeys == ModifierKeys.None && m_VirtualKeyCode == VirtualKeyCode.VK_NONE;
            }
        }

        public bool IsPassthrough { get; set; }        

        public VirtualKeyCode VirtualKeyCode
        {
            get { return m_VirtualKeyCode; }
            set { m_VirtualKeyCode = value; }
        }

        public ModifierKeys ModifierKeys
        {
            get { return m_ModifierKeys; }
            set
            {
                if (m_ModifierKeys == value)
                {
                    return;
                }

                m_ModifierKeys = value;
            }
        }

        public VirtualKeyCode CustomModifier
        {
            get { return m_CustomModifier; }
            set
            {
                if (value != m_CustomModifier)
                {
                    m_CustomModifier = value;
                }
            }
        }

        public bool PreventModifiers { get; set; }

        public bool ShowOnSettings { get; set; }

        public bool IsHold { get; set; }  

        /// <summary>
        /// Hidden in settings whenever the associated extension is missing, uninstalled or
        /// disabled, even if ShowOnSettings is true.
        /// </summary>
        public bool CalculatedShowOnSettings
        {
            get
            {
                return ShowOnSettings && IsAssociatedAppInstalledAndEnabled();
            }
        }

        #region Obsolete Members

        [XmlIgnore]
        public string HotKeyTitle { get; set; }

        [XmlIgnore]
        public virtual string HotKeyCategory { get; set; }

        /// <summary>
        /// The title is computed once from Key (that is, Name) and cached in HotKeyTitle. A null
        /// Name or any exception caches an empty title. A "{0}" in the title is replaced with
        /// "Ixnevia".
        /// </summary>
        public string HotKeyParsedTitle
        {
            get 
            {
                if (HotKeyTitle == null)
                {
                    try
                    {
                        if (Key != null && !string.IsNullOrEmpty(Key.ToString()))
                        {
                            HotKeyTitle = Key.ToString();
                        }
                        else
                        {
                            HotKeyTitle = "";
                        }
                    }
                    catch
                    {
                        HotKeyTitle = "";
                    }
                }
                
                // Only "{0}" is filled. Any other brace pattern in the cached title makes
                // string.Format throw here, outside the try block.
                return string.Format(HotKeyTitle,"Ixnevia");

            }
        }

        /// <summary>
        /// Returns Name as an object. HotKeyParsedTitle builds its title from this value.
        /// </summary>
        public object Key
        {
            get { return Name; }
        }

        #endregion

        #endregion Properties


        #region Methods

        /// <summary>
        /// List and text displays therefore show the key combination, not Name.
        /// </summary>
        public override string ToString()
        {
            return PrettyName;
        }


        /// <summary>
        /// Needs LoginSession.Instance with its ExtensionDataManager available whenever
        /// AssociatedAppId is set. An unknown id yields false.
        /// </summary>
        public bool IsAssociatedAppInstalledAndEnabled()
        {
            if (string.IsNullOrEmpty(AssociatedAppId))
            {
                return true;
            }

            ExtensionData extensionData = LoginSession.Instance.ExtensionDataManager.GetExtension(AssociatedAppId);

            if (extensionData != null && extensionData.IsInstalled && extensionData.IsEnabled)
            {
                return true;
            }

            return false;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Raises the event synchronously on the calling thread, unless the delegate's target is a
        /// DispatcherObject owned by another thread. In that case the whole event is queued
        /// asynchronously on that dispatcher.
        /// </summary>
        public virtual void onPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                // Target of a multicast delegate is the target of its last handler, so only that
                // subscriber's thread decides whether to marshal.
                if (PropertyChanged.Target is DispatcherObject)
                {
                    // A null Dispatcher makes this comparison null, which is not equal to false,
                    // so such targets get a direct call.
                    if( false == ((DispatcherObject)PropertyChanged.Target).Dispatcher?.CheckAccess() )
                    {
                        ((DispatcherObject)PropertyChanged.Target).Dispatcher
                            .BeginInvoke(
                                PropertyChanged,
                                this,
                                e);
                        return;
                    }
                }
                PropertyChanged(this, e);
            }
        }

        #endregion

        #endregion Methods        


        #region Unrelevant for sirialization
        [XmlIgnore]
        public int Ordinal
        { get; set; }
        
        [XmlIgnore]
        public bool AllowAsync
        { get; set; }
                
        [XmlIgnore]
        public Action ActionToExecute
        { get; set; }

        /// <summary>
        /// The action runs synchronously on the caller's thread, and its exceptions propagate. The
        /// return value tells whether it ran.
        /// </summary>
        public bool ExecuteAction()
        {
            if (ActionToExecute != null && IsAssociatedAppInstalledAndEnabled())
            {
                ActionToExecute();
                return true;
            }
            return false;
        }
                
        #endregion

        /// <summary>
        /// Always creates a base IxneviaHotKey, so ExtensionUID and ActionType are not carried
        /// over. ShouldBlock, IsPassthrough, PreventModifiers, IsHold and AllowAsync are not copied
        /// either. The initializer runs after the default constructor, so the copied values replace
        /// its defaults, and ModifierKeys is copied raw without cleaning.
        /// </summary>
        public IxneviaHotKey Clone()
        {
            IxneviaHotKey newHotKey = new IxneviaHotKey()
            {
                Name = Name,
                Ordinal = Ordinal,
                HotKeyBindingScope = HotKeyBindingScope,
                HotKeyTitle = HotKeyTitle,
                HotKeyCategory = HotKeyCategory,
                ActionToExecute = ActionToExecute,
                VirtualKeyCode = VirtualKeyCode,
                ModifierKeys = ModifierKeys,
                ShowOnSettings = ShowOnSettings,
                IsEnabled = IsEnabled,
                AssociatedAppId = AssociatedAppId,
                CustomModifier = CustomModifier
            };

            return newHotKey;
        }


        /// <summary>
        /// Covers both Alt, Ctrl, Shift and Windows keys plus the Apps key, a wider set than the
        /// three that GetCleanModifiers strips.
        /// </summary>
        public static bool IsKeyPureModifer(Key i_Key)
        {
            return (i_Key == System.Windows.Input.Key.LeftAlt || i_Key == System.Windows.Input.Key.RightAlt || i_Key == System.Windows.Input.Key.LeftCtrl || i_Key == System.Windows.Input.Key.RightCtrl || i_Key == System.Windows.Input.Key.LeftShift || i_Key == System.Windows.Input.Key.RightShift || i_Key == System.Windows.Input.Key.LWin || i_Key == System.Windows.Input.Key.RWin || i_Key == System.Windows.Input.Key.Apps);
        }

        public static bool IsKeyTextRelated(Key i_Key)
        {
            bool isKeyTextRelated = false;

            // The range checks rely on A to Z, D0 to D9 and NumPad0 to NumPad9 being contiguous in
            // the WPF Key enum.
            if ( (i_Key >= System.Windows.Input.Key.A && i_Key <= System.Windows.Input.Key.Z) ||
                 (i_Key >= System.Windows.Input.Key.D0 && i_Key <= System.Windows.Input.Key.D9) ||
                 (i_Key >= System.Windows.Input.Key.NumPad0 && i_Key <= System.Windows.Input.Key.NumPad9) ||                 
                 (i_Key == System.Windows.Input.Key.Oem4) ||
                 (i_Key == System.Windows.Input.Key.Oem6) ||
                 (i_Key == System.Windows.Input.Key.DeadCharProcessed) || 
                 (i_Key == System.Windows.Input.Key.Oem1) ||
                 (i_Key == System.Windows.Input.Key.Oem3) ||
                 (i_Key == System.Windows.Input.Key.Oem5) ||
                 (i_Key == System.Windows.Input.Key.Oem7) ||
                 (i_Key == System.Windows.Input.Key.OemPeriod) ||
                 (i_Key == System.Windows.Input.Key.OemComma) ||
                 (i_Key == System.Windows.Input.Key.OemMinus) ||
                 (i_Key == System.Windows.Input.Key.Add) ||
                 (i_Key == System.Windows.Input.Key.Divide) ||
                 (i_Key == System.Windows.Input.Key.Multiply) ||
                 (i_Key == System.Windows.Input.Key.Subtract) ||
                 (i_Key == System.Windows.Input.Key.Oem102) ||
                 (i_Key == System.Windows.Input.Key.Decimal) ||
                 i_Key == System.Windows.Input.Key.OemQuestion ||
                 i_Key == System.Windows.Input.Key.OemQuotes  ||
                 i_Key == System.Windows.Input.Key.OemPlus )
            {
                isKeyTextRelated = true;
            }

            return isKeyTextRelated;
        }

        /// <summary>
        /// This overload accepts a narrower set than the Key overload: numpad operators, Decimal,
        /// OEM 102 and DeadCharProcessed are not included here.
        /// </summary>
        public static bool IsKeyTextRelated(VirtualKeyCode i_Key)
        {
            bool isKeyTextRelated = false;

            if ((i_Key >= VirtualKeyCode.VK_A && i_Key <= VirtualKeyCode.VK_Z) ||
                 (i_Key >= VirtualKeyCode.VK_0 && i_Key <= VirtualKeyCode.VK_9) ||
                 (i_Key >= VirtualKeyCode.VK_NUMPAD0 && i_Key <= VirtualKeyCode.VK_NUMPAD9) ||
                 (i_Key == VirtualKeyCode.VK_OEM_PLUS) ||
                 (i_Key == VirtualKeyCode.VK_OEM_4) ||
                 (i_Key == VirtualKeyCode.VK_OEM_6) ||                 
                 (i_Key == VirtualKeyCode.VK_OEM_5) ||
                 (i_Key == VirtualKeyCode.VK_OEM_MINUS) ||
                 (i_Key == VirtualKeyCode.VK_OEM_1) ||
                 (i_Key == VirtualKeyCode.VK_OEM_2) ||
                 (i_Key == VirtualKeyCode.VK_OEM_7) ||
                 (i_Key == VirtualKeyCode.VK_OEM_COMMA) ||
                 (i_Key == VirtualKeyCode.VK_OEM_3) ||
                 (i_Key == VirtualKeyCode.VK_OEM_PERIOD))
            {
                isKeyTextRelated = true;
            }

            return isKeyTextRelated;
        }
    }

    /// <summary>
    /// A hotkey contributed by an extension, identified by ExtensionUID.
    /// </summary>
    public class IxneviaExtensionHotKey : IxneviaHotKey
    {
        private string m_UID;

        public IxneviaExtensionHotKey()
            : base()
        {
        }

        public string ExtensionUID 
        {
            get { return m_UID; }
            set { m_UID = value; }
        }

        [XmlIgnore]
        public eHotKeyActionType ActionType 
        { 
            get; 
            set; 
        }        

        [XmlIgnore]
        public override string HotKeyCategory
        {
            // Resolved from the extension manager on every read, and null when the extension is
            // unknown. The setter discards values, so deserialized or assigned categories never
            // override it.
            get
            {
                ExtensionData extData = LoginSession.Instance.ExtensionDataManager.GetExtension(m_UID);
                if (extData == null)
                {
                    return null;
                }

                return extData.Metadata.Name;
            }

            set
            {
                //do nothing
            }
        }
    }

    /// <summary>
    /// <see cref="IxneviaHotKeyEventArgs"/>
    /// </summary>
    public class IxneviaHotKeyEventArgs : EventArgs
    {
        public IxneviaHotKey IxneviaHotKey { get; set; }
        public eKeyState KeyState { get; set; }
    }

    /// <summary>
    /// <see cref="IxneviaHotKeyValidationEventArgs"/>
    /// </summary>
    public class IxneviaHotKeyValidationEventArgs : EventArgs
    {
        /// <summary>
        /// Key and modifiers are fixed at construction. IgnoreKeyPress starts false, and handlers
        /// may set it.
        /// </summary>
        public IxneviaHotKeyValidationEventArgs(VirtualKeyCode i_KeyCode, ModifierKeys i_Modifiers)
        {
            VirtualKeyCode = i_KeyCode;
            ModifierKeys = i_Modifiers;
            IgnoreKeyPress = false;
        }

        public VirtualKeyCode VirtualKeyCode { get; private set; }

        public ModifierKeys ModifierKeys { get; private set; }

        public bool IgnoreKeyPress { get; set; }
    }
}
