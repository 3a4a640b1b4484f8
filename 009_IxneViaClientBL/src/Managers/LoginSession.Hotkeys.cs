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
        }
    }
}
