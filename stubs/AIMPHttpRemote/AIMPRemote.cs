// Stand-in for AIMPHttpRemote, the client of the AIMP player's HTTP control plugin. Its protocol is
// not reproduced here: Connect ends Disconnected. Not the real library.
using System;

namespace AIMPHttpRemote
{
    public enum eAIMPConnectionState
    {
        Disconnected,
        Connected
    }

    public class AIMPTrack
    {
        public string Title { get; set; } = string.Empty;
        public int Length { get; set; }
    }

    public class AIMPRemote
    {
        public event EventHandler AIMPConnectionStateChanged;
        public event EventHandler IsPlayingChanged;
        public event EventHandler PlayingTrackChanged;
        public event EventHandler PositionChanged;
        public event EventHandler VolumeChanged;

        public eAIMPConnectionState AIMPConnectionState { get; private set; }
        public bool IsPlaying { get; private set; }
        public AIMPTrack PlayingTrack { get; private set; } = new AIMPTrack();
        public int Position { get; private set; }
        public int Volume { get; private set; }

        public void Connect(int port, string host)
        {
            AIMPConnectionState = eAIMPConnectionState.Disconnected;
            AIMPConnectionStateChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Disconnect()
        {
            AIMPConnectionState = eAIMPConnectionState.Disconnected;
        }

        public void SetVolume(int volume) { }
        public void Mute() { }
        public void UnMute() { }
        public void Play() { }
        public void Pause() { }
        public void NextTrack() { }
        public void PreviousTrack() { }
    }
}
