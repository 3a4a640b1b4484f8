using IxneVia.Client.BL.Managers;

namespace IxneVia.Client.BL
{
    /// <summary>The client's skin: the installed skin app the user chose, applied to the client and the overlay.</summary>
    public partial class LoginSession
    {
        public SkinsManager SkinsManager { get; private set; }

        /// <summary>
        /// Follows the apps, which it watches for a removed skin, and the injected games, which get
        /// the overlay's skin; a machine without WPF (which the skin's images need) starts without it.
        /// </summary>
        partial void CreateSkinsManager()
        {
            createOrLog(() => SkinsManager = new SkinsManager(SyncContext), "The skins could not be loaded");
        }
    }
}
