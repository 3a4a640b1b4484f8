/*
 * Holds the hot key settings, all of them notifiable. There are three list settings: two hold
 * IxneviaHotKey and one holds IxneviaExtensionHotKey. There are also twelve single IxneviaHotKey
 * settings, each starting as null. A HotKeyChanged event is declared, and HotKeyChangedEvent
 * exposes its current delegate. The base page's notification for all properties is overridden to
 * walk the page's cloned properties by key.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using IxneVia.BL.Interfaces.Framework.Settings;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.Framework.Settings
{
    public class SettingsPageHotKeys : SettingsPage
    {
        private readonly NotifiableSettingsProperty<List<IxneviaHotKey>> m_HotKeys =
            new NotifiableSettingsProperty<List<IxneviaHotKey>>(new List<IxneviaHotKey>());

        private readonly NotifiableSettingsProperty<List<IxneviaExtensionHotKey>> m_ExtensionHotKeys =
            new NotifiableSettingsProperty<List<IxneviaExtensionHotKey>>(new List<IxneviaExtensionHotKey>());

        /// <summary>
        /// This has the same element type as HotKeys but is kept as a separate setting with its own
        /// empty default list.
        /// </summary>
        private readonly NotifiableSettingsProperty<List<IxneviaHotKey>> m_HotKeysWoT =
            new NotifiableSettingsProperty<List<IxneviaHotKey>>(new List<IxneviaHotKey>());

        public event EventHandler<IxneviaHotKeyEventArgs> HotKeyChanged;

        /// <summary>
        /// Each single hot key setting is a public field, not a property, and starts with no key
        /// assigned. Code that reads it must handle a null value.
        /// </summary>
        public NotifiableSettingsProperty<IxneviaHotKey> Control_Overlay
            = new NotifiableSettingsProperty<IxneviaHotKey>(null) ;

        public NotifiableSettingsProperty<IxneviaHotKey> Start_Stop_VideoRecording
            = new NotifiableSettingsProperty<IxneviaHotKey>(null);

        public NotifiableSettingsProperty<IxneviaHotKey> Screen_Shot
            = new NotifiableSettingsProperty<IxneviaHotKey>(null);

        public NotifiableSettingsProperty<IxneviaHotKey> PTT
            = new NotifiableSettingsProperty<IxneviaHotKey>(null);

        public NotifiableSettingsProperty<IxneviaHotKey> Enable_Disable_FPS_Monitor
            = new NotifiableSettingsProperty<IxneviaHotKey>(null);

        public NotifiableSettingsProperty<IxneviaHotKey> Show_Hide_Browser_Window
            = new NotifiableSettingsProperty<IxneviaHotKey>(null);

        public NotifiableSettingsProperty<IxneviaHotKey> Show_Hide_MediaPlayer_Window
            = new NotifiableSettingsProperty<IxneviaHotKey>(null);

        public NotifiableSettingsProperty<IxneviaHotKey> Show_Hide_MediaRecorder_Window
            = new NotifiableSettingsProperty<IxneviaHotKey>(null);

        public NotifiableSettingsProperty<IxneviaHotKey> Show_Hide_Teamspeak_Window
            = new NotifiableSettingsProperty<IxneviaHotKey>(null);

        public NotifiableSettingsProperty<IxneviaHotKey> Show_Hide_Teamspeak_Channel_Window
            = new NotifiableSettingsProperty<IxneviaHotKey>(null);

        public NotifiableSettingsProperty<IxneviaHotKey> Show_Hide_Twitch
            = new NotifiableSettingsProperty<IxneviaHotKey>(null);

        public NotifiableSettingsProperty<IxneviaHotKey> Twitch_Play_Commercial
            = new NotifiableSettingsProperty<IxneviaHotKey>(null);

        public SettingsPageHotKeys(Dispatcher i_Dispatcher, AppSettingsBase i_AppSettingsBase)
            : base(i_Dispatcher, i_AppSettingsBase)
        {
        }

        public NotifiableSettingsProperty<List<IxneviaHotKey>> HotKeys
        {
            get { return m_HotKeys; }
        }

        public NotifiableSettingsProperty<List<IxneviaExtensionHotKey>> ExtensionHotKeys
        {
            get { return m_ExtensionHotKeys; }
        }

        public NotifiableSettingsProperty<List<IxneviaHotKey>> HotKeysWoT
        {
            get { return m_HotKeysWoT; }
        }

        /// <summary>
        /// Code outside the class cannot read an event directly, so this returns its current
        /// delegate. The value is null while nothing is subscribed, so check for null before
        /// invoking it.
        /// </summary>
        public EventHandler<IxneviaHotKeyEventArgs> HotKeyChangedEvent
        {
            get { return HotKeyChanged; }
        }

        protected override void OnNotifiedAllProperties()
        {
            // Each item from CloneProperties is read through its string Key.
            foreach (var propertyPair in CloneProperties())
            {
                // StartsWith is a case-sensitive prefix test, so "HotKeysWoT" also matches
                // "HotKeys" and is skipped here. "ExtensionHotKeys" does not match and falls
                // through.
                if (!propertyPair.Key.StartsWith("HotKeys"))
                {
                    // The == comparison on strings is exact and ordinal, so this is true only for
                    // the key "ExtensionHotKeys" itself.
                    bool handleAsExtensionHotKeys = "ExtensionHotKeys" == propertyPair.Key;
                }
            }
        }
    }
}
