// Stand-in for WMPRemote, the remote control of Windows Media Player over COM. Windows Media Player
// cannot be driven here: IsRunning looks for its process, Connect never connects and says so through
// ConnectionStateChanged. Not the real library.
using System;
using System.Diagnostics;

namespace WMPRemote
{
    public enum WMPPlayState
    {
        wmppsPlaying = 3
    }

    public class WMPPlayStateEventArgs : EventArgs
    {
        public WMPPlayStateEventArgs(WMPPlayState playState)
        {
            PlayState = playState;
        }

        public WMPPlayState PlayState { get; private set; }
    }

    public class WindowsMediaPlayerRemote
    {
        public event EventHandler ConnectionStateChanged;
        public event EventHandler MediaChanged;
        public event EventHandler<WMPPlayStateEventArgs> PlayStateChanged;
        public event EventHandler Disconnected;

        public bool IsConnected { get; private set; }
        public bool IsPlaying { get; private set; }
        public int Volume { get; set; }
        public double SongPosition { get; private set; }
        public double SongDuration { get; private set; }
        public string SongURL { get; private set; }

        public bool IsRunning()
        {
            return Process.GetProcessesByName("wmplayer").Length > 0;
        }

        public void Connect()
        {
            IsConnected = false;
            ConnectionStateChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Disconnect()
        {
            if (IsConnected)
            {
                IsConnected = false;
                Disconnected?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Mute(bool isMuted) { }
        public void Play() { }
        public void Pause() { }
        public void Next() { }
        public void Prev() { }
    }
}
