// Stand-in for iTunesLib, the COM type library of the iTunes player. iTunes is not installed here,
// so creating iTunesAppClass fails as COM does for a class that is not registered. The other types
// carry the members the client uses. Not the real library.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace iTunesLib
{
    public enum ITPlayerState
    {
        ITPlayerStatePlaying = 1
    }

    public delegate void _IiTunesEvents_OnPlayerPlayEventEventHandler(object iTrack);
    public delegate void _IiTunesEvents_OnPlayerStopEventEventHandler(object iTrack);
    public delegate void _IiTunesEvents_OnSoundVolumeChangedEventEventHandler(int newVolume);
    public delegate void _IiTunesEvents_OnPlayerPlayingTrackChangedEventEventHandler(object iTrack);

    public interface IITArtwork
    {
        void SaveArtworkToFile(string filePath);
    }

    public interface IITArtworkCollection : IEnumerable
    {
        int Count { get; }
    }

    public interface IITTrack
    {
        string Name { get; }
        string Artist { get; }
        string Album { get; }
        int Duration { get; }
        int PlayOrderIndex { get; }
        IITArtworkCollection Artwork { get; }
    }

    public interface IITTrackCollection : IEnumerable
    {
        int Count { get; }
    }

    public interface IITPlaylist
    {
        IITTrackCollection Tracks { get; }
    }

    public interface iTunesApp
    {
        ITPlayerState PlayerState { get; }
        IITTrack CurrentTrack { get; }
        IITPlaylist CurrentPlaylist { get; }
        int SoundVolume { get; set; }
        bool Mute { get; set; }
        int PlayerPosition { get; set; }
        void Play();
        void Pause();
        void NextTrack();
        void PreviousTrack();
        void Rewind();
        event _IiTunesEvents_OnPlayerPlayEventEventHandler OnPlayerPlayEvent;
        event _IiTunesEvents_OnPlayerStopEventEventHandler OnPlayerStopEvent;
        event _IiTunesEvents_OnSoundVolumeChangedEventEventHandler OnSoundVolumeChangedEvent;
        event _IiTunesEvents_OnPlayerPlayingTrackChangedEventEventHandler OnPlayerPlayingTrackChangedEvent;
    }

    public class iTunesAppClass : iTunesApp
    {
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        public iTunesAppClass()
        {
            throw new COMException("Class not registered (iTunes is not installed)", REGDB_E_CLASSNOTREG);
        }

        public ITPlayerState PlayerState { get; private set; }
        public IITTrack CurrentTrack { get; private set; }
        public IITPlaylist CurrentPlaylist { get; private set; }
        public int SoundVolume { get; set; }
        public bool Mute { get; set; }
        public int PlayerPosition { get; set; }
        public void Play() { }
        public void Pause() { }
        public void NextTrack() { }
        public void PreviousTrack() { }
        public void Rewind() { }
        public event _IiTunesEvents_OnPlayerPlayEventEventHandler OnPlayerPlayEvent;
        public event _IiTunesEvents_OnPlayerStopEventEventHandler OnPlayerStopEvent;
        public event _IiTunesEvents_OnSoundVolumeChangedEventEventHandler OnSoundVolumeChangedEvent;
        public event _IiTunesEvents_OnPlayerPlayingTrackChangedEventEventHandler OnPlayerPlayingTrackChangedEvent;
    }
}
