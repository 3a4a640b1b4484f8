using IxneVia.Client.BL.Managers;

namespace IxneVia.Client.BL
{
    /// <summary>
    /// The session's control of the game's and the call's volume, which follows the overlay, and
    /// the music player the music window drives.
    /// </summary>
    public partial class LoginSession
    {
        public SystemAudioManager SystemAudioManager { get; private set; }

        /// <summary>The one music player controller at a time (the built-in player, iTunes, ...), made when the music window asks.</summary>
        public MusicPlayersManager MusicPlayersManager { get; private set; }

        /// <summary>
        /// A machine without the Windows audio libraries keeps the manager, with no devices, and
        /// one without WPF (which the manager's game icon needs) has none, rather than failing the
        /// whole start-up.
        /// </summary>
        partial void CreateSystemAudioManager()
        {
            MusicPlayersManager = new MusicPlayersManager(SyncContext);
            createOrLog(() =>
            {
                SystemAudioManager = new SystemAudioManager();
                SystemAudioManager.InitSystemAudioManager();
            }, "System audio could not be read");
        }
    }
}
