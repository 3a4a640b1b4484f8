using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers;

namespace IxneVia.Client.BL
{
    /// <summary>The session's hot-key bindings, which the voice calls and screenshots listen to.</summary>
    public partial class LoginSession
    {
        public HotkeyUtils KeyBindingManager { get; private set; }

        partial void CreateKeyBindingManager()
        {
            KeyBindingManager = new HotkeyUtils();
            // The client's own hotkeys (the hotkeys settings page) are stored with the games'
            // hotkeys, where GetHotKey finds them, once the installed apps are known: the hotkeys
            // of built-in apps that are missing or disabled go.
            ExtensionDataManager.Loaded += (sender, e) => GamesManager.Settings.RestoreBuiltInHotkeys(SettingsBL.StaticHotKeys.HotKeys.Value);
        }
    }
}
