// Stand-in for the Winamp remote, which drives Winamp through its window messages. Winamp cannot be
// driven here: IsRunning looks for its process and Connect ends in ConnectionFailed. Not the real
// library.
using System;
using System.Diagnostics;

namespace Winamp
{
    public class WinampTrack
    {
        public string Filename { get; set; } = string.Empty;
        public int Length { get; set; }
    }

    public class WinampRemote
    {
        public enum eConnectionState
        {
            NotConnected,
            IsConnected,
            ConnectionFailed
        }

        public event EventHandler ConnectionStateChanged;
        public event EventHandler IsPlayingChanged;
        public event EventHandler PlayingTrackChanged;
        public event EventHandler PositionChanged;
        public event EventHandler VolumeChanged;

        public eConnectionState ConnectionState { get; private set; }
        public bool IsPlaying { get; private set; }
        public WinampTrack PlayingTrack { get; private set; } = new WinampTrack();
        public int Position { get; private set; }
        public int Volume { get; private set; }

        public bool IsRunning()
        {
            return Process.GetProcessesByName("winamp").Length > 0;
        }

        public void Connect()
        {
            ConnectionState = eConnectionState.ConnectionFailed;
            ConnectionStateChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Disconnect()
        {
            ConnectionState = eConnectionState.NotConnected;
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
