using System;
using IxneVia.Client.BL.Properties;

namespace IxneVia.Client.BL.MusicPlayerControllerAdapters
{
    /// <summary>
    /// Contract each player controller implements. State changes are announced by the events below.
    /// </summary>
    public interface IMusicPlayerControllerService
    {
        /// <summary>
        /// These events carry no data; read the new value from the matching property.
        /// </summary>
        event EventHandler CurrentlyPlayingAlbumCoverPathChanged;
        event EventHandler CurrentlyPlayingChanged;
        event EventHandler IsPlayingChanged;
        event EventHandler PlayerStateChanged;
        event EventHandler PlayerConnectionStateChanged;
        event EventHandler SoundVolumeChanged;

        /// <summary>
        /// Gets or sets a Song object with complete information of the currently playing song.
        /// </summary>
        Song CurrentlyPlayingSong { get; set; }

        /// <summary>
        /// Gets or sets the value of the private field backing the Playing property. When the value is set, it checks the player state and
        /// calls to Play or Pause if needed.
        /// </summary>
        ePlayerState PlayerState { get; set; }

        /// <summary>
        /// Gets or sets whether the player is connected or disconnected and the reason it was disconnected.
        /// </summary>
        ePlayerConnectionState PlayerConnectionState { get; set; }

        /// <summary>
        /// Setting this value should adjust the player volume to the requested volume.
        /// 
        /// Getting this value is relevant when the player controller service is started or when user changes the volume through the player UI.
        /// Hence, should the player not be running on start for example, the inherited implementation should keep the value of the setting till the player
        /// starts and then apply that setting.
        /// </summary>
        int SoundVolume { get; set; }

        /// <summary>
        /// Changes the player volume by calculated relative delta.
        /// </summary>
        /// <param name="i_NewVolume"></param>
        void SetSoundVolume(int i_NewVolume);

        /// <summary>
        /// This function must be called when the player control button is pressed. The remote player class must provide the implementation according to the
        /// player capabilities. If the remote player has an indication of it's state, it is highly recommended to use it.
        /// </summary>
        void Play();
        /// <summary>
        /// This function must be called when the player control button is pressed. The remote player class must provide the implementation according to the
        /// player capabilities. If the remote player has an indication of it's state, it is highly recommended to use it.
        /// </summary>
        void Pause();

        /// <summary>
        /// This function must be called when the player control button is pressed. The remote player class must provide the implementation according to the
        /// player capabilities. If the remote player has an indication of it's state, it is highly recommended to use it.
        /// </summary>
        void NextSong();

        /// <summary>
        /// This function must be called when the player control button is pressed. The remote player class must provide the implementation according to the
        /// player capabilities. If the remote player has an indication of it's state, it is highly recommended to use it.
        /// </summary>
        void PreviousSong();

        void OpenMediaFolder(string i_Path);

        /// <summary>
        /// Calls to that method are made when the user asks to mute the player. Obviously, should be of no effect if player doesn't support this feature.
        /// Currently there is no way to understand whether the UI (if exists), is supports this feature. Thus, the BL implementation supports backward
        /// compatibility. Later on, this will be handled better in WPF implementations.
        /// </summary>
        /// <param name="i_IsMuted"></param>
        void Mute(bool i_IsMuted);

        /// <summary>
        /// Gets the current track position in milliseconds
        /// </summary>
        int CurrentPosition { get;}

        /// <summary>
        /// Gets or sets the length of the current track in milliseconds
        /// </summary>
        int CurrentTrackLength { get; set; }

        /// <summary>
        /// Gets whether the player supports mute or not.
        /// </summary>
        bool MuteFeatureAvailable { get; }

        /// <summary>
        /// This method is relevant for players which require initialization before they can be controlled (E.g, player is a Library with shared ownership).
        /// For other players which their life cycle are independent of the host player, it is recommended to leave the default empty implementation.
        /// </summary>
        void ConnectToService();

        /// <summary>
        /// This method is relevant for players which require de-initialization before they can be controlled (E.g, player is a Library with shared ownership).
        /// For other players which their life cycle are independent of the host player, it is recommended to leave the default empty implementation.
        /// </summary>
        void DisconnectFromService();

    }

    /// <summary>
    /// Flags enum with no zero member, so an unset value, 0, matches no named state.
    /// </summary>
    [Flags]
    public enum ePlayerConnectionState
    {
        Disconnected_OtherReason = 1,
        Disconnected_VLCDisconnected = 2,
        Disconnected_NotInstalled = 4,
        Disconnected_NotRunning = 8,
        /// <summary>
        /// Connecting and Connected are left out of Disconnected.
        /// </summary>
        Connecting = 16,
        Connected = 32,
        Disconnected_AIMPDisconnected = 64,
        /// <summary>
        /// Union of every disconnect reason: 1|2|4|8|64 = 79. Test with (state &amp; Disconnected)
        /// != 0, since a single reason such as NotRunning (8) never equals 79. A new reason must be
        /// added here too.
        /// </summary>
        Disconnected = Disconnected_AIMPDisconnected | Disconnected_NotRunning | Disconnected_NotInstalled | Disconnected_VLCDisconnected | Disconnected_OtherReason,
        // The name the music player window tests the same union by.
        ConnectionErrorFlags = Disconnected
    }

    /// <summary>
    /// Paused is 0 and so is the default.
    /// </summary>
    public enum ePlayerState
    {
        Paused = 0,
        Playing = 1,
        // The same states under the names some players' adapters use.
        NotPlaying = Paused,
        DontPlay = Paused,
        DoPlay = Playing
    }
}
