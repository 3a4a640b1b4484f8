/*
 * Mirrors the state of a running Windows Media Player into the base-class properties.
 * ConnectToService sets Connecting, then on the async path creates the remote, checks that WMP is
 * running and connects. Each failure waits two seconds and then posts Disconnected_OtherReason. On
 * success, a sync action subscribes to ConnectionStateChanged and runs OnConnectionStateChanged,
 * which, once connected, wires the media, play-state and disconnect events, copies the volume,
 * sets Connected and loads the current track. The event handlers post their work through
 * m_Actions.RegisterSyncAction before touching CurrentlyPlayingSong or PlayerState.
 */
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.BL.MusicPlayerControllerAdapters;
using System;
using WMPRemote;
using logger = IxneVia.Client.CommonUtils.Logging.LogHelper;

namespace IxneVia.Client.BL.MusicPlayerControllerAdapters
{
    /// <summary>
    /// Adapter for Windows Media Player through WindowsMediaPlayerRemote. It needs no install
    /// lookup.
    /// </summary>
    public class WMPControllerService : MusicPlayerControllerServiceBase<WMPControllerService>
    {
        private static readonly CommonUtils.Logging.ILogger s_Logger = logger.GetLogger();
        private static Type s_thisType = typeof(WMPControllerService);
        /// <summary>
        /// Assigned only inside ConnectToService's async action. Every member except
        /// DisconnectFromService reads it directly, so those members expect ConnectToService to
        /// have run first.
        /// </summary>
        private WindowsMediaPlayerRemote m_WMPRemote;

        public WMPControllerService(ISynchronizationContext i_SyncContext) : base(i_SyncContext) { }

        public override void ConnectToService()
        {
            // Connecting is set on the calling thread before the remote work is queued, so the
            // state changes before any delay or failure.
            this.PlayerConnectionState = ePlayerConnectionState.Connecting;
            m_Actions.RegisterAsyncAction(() =>
                {
                    try
                    {
                        this.m_WMPRemote = new WindowsMediaPlayerRemote();
                        s_Logger.LogInfo("Connecting to WMP");
                        // Reports a disconnect without connecting when WMP is not running, after
                        // the same 2 second delay.
                        if (!this.m_WMPRemote.IsRunning())
                        {
                            s_Logger.LogInfo("WMP not running.");
                            System.Threading.Thread.Sleep(2000);
                            m_Actions.RegisterSyncAction(delegate
                            {
                                    this.PlayerConnectionState = ePlayerConnectionState.Disconnected_OtherReason;
                            });
                            return;
                        }
                        // Reached only when IsRunning was true. If Connect throws, the catch below
                        // reports the same Disconnected_OtherReason as the not-running case.
                        this.m_WMPRemote.Connect();
                    }
                    catch (Exception ex)
                    {
                        s_Logger.LogInfo("Unable to connect to WMP: " + ex);
                        System.Threading.Thread.Sleep(2000);
                        m_Actions.RegisterSyncAction(delegate
                        {
                            this.PlayerConnectionState = ePlayerConnectionState.Disconnected_OtherReason;
                        });

                        return;
                    }

                    // Subscribing and the first check run as a sync action, so they happen on the
                    // same context as the event handlers that also change the base state.
                    m_Actions.RegisterSyncAction(() =>
                    {
                        try
                        {
                            // Subscribes before the first OnConnectionStateChanged call, so a
                            // connection that completes later is still picked up.
                            this.m_WMPRemote.ConnectionStateChanged += m_WMPRemote_ConnectionStateChanged;
                            OnConnectionStateChanged();
                        }
                        catch (Exception ex)
                        {
                            s_Logger.HandleCatch(ex, "Unable to connect to WMP");
                            System.Threading.Thread.Sleep(2000);
                            // The state is set directly here because this code already runs inside
                            // a sync action.
                            PlayerConnectionState = ePlayerConnectionState.Disconnected_OtherReason;
                        }
                    });
                }, true);
        }

        void m_WMPRemote_ConnectionStateChanged(object sender, EventArgs e)
        {
            // The handler only posts. OnConnectionStateChanged then runs on the sync context, like
            // the other state changes.
            m_Actions.RegisterSyncAction(() =>
                {
                    OnConnectionStateChanged();
                });
        }

        /// <summary>
        /// Runs on every connection state event and attaches its handlers each time the remote
        /// reports connected.
        /// </summary>
        private void OnConnectionStateChanged()
        {
            if (m_WMPRemote.IsConnected)
            {
                m_WMPRemote.MediaChanged += PlayingTrackChanged;
                m_WMPRemote.PlayStateChanged += OnPlayStateChanged;
                m_WMPRemote.Disconnected += OnWmpDisconnected;
                // The volume is copied with no scaling, and SetSoundVolume writes its value back
                // unscaled, so both directions use the same range.
                SoundVolume = m_WMPRemote.Volume;
                PlayerConnectionState = ePlayerConnectionState.Connected;
                // Called directly so that a track already loaded in WMP is shown without waiting
                // for a MediaChanged event.
                PlayingTrackChanged(this, null);
            }
        }

        void OnWmpDisconnected(object sender, EventArgs e)
        {
            m_Actions.RegisterSyncAction(() =>
                {
                    PlayerConnectionState = ePlayerConnectionState.Disconnected_OtherReason;
                });
        }

        void OnPlayStateChanged(object sender, WMPPlayStateEventArgs e)
        {
            m_Actions.RegisterSyncAction(() =>
                {
                    // Only wmppsPlaying maps to Playing. Paused, stopped, buffering and every
                    // other WMP state map to NotPlaying.
                    this.PlayerState = (e.PlayState == WMPPlayState.wmppsPlaying) ? ePlayerState.Playing : ePlayerState.NotPlaying;
                });
        }

        void PlayingTrackChanged(object sender, EventArgs e)
        {
            m_Actions.RegisterSyncAction(() =>
                {
                    try
                    {
                        Song newSong;

                        string newSongPath = m_WMPRemote.SongURL;
                        // WMP raises a media change when a paused track resumes. The same path is
                        // skipped so the current Song is not disposed and rebuilt.
                        if (this.CurrentlyPlayingSong != null && this.CurrentlyPlayingSong.FilePath == newSongPath)
                        {
                            s_Logger.LogVerbose("Media changed to same song. Probably due to playing a paused track. Doing nothing.");
                            return;
                        }

                        // An empty, whitespace-only or missing path gives an empty Song.
                        if (string.IsNullOrWhiteSpace(newSongPath) || !System.IO.File.Exists(newSongPath))
                        {
                            // A path that is not a local file, such as a stream URL, fails
                            // File.Exists and also lands here.
                            newSong = new Song();
                        }
                        else
                        {
                            newSong = new Song(m_WMPRemote.SongURL);
                        }

                        s_Logger.LogVerbose("Setting current song to {0}", newSongPath);
                        SetCurrentSong(newSong);
                        // The play state is read from the remote, so a track change while paused
                        // keeps NotPlaying.
                        PlayerState = (m_WMPRemote.IsPlaying) ? ePlayerState.Playing : ePlayerState.NotPlaying;
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged, so a bad media change does not stop later sync
                        // actions.
                        s_Logger.HandleCatch(ex, "");
                    }
                });
        }

        /// <summary>
        /// Disposes the old Song before storing the new one. The same-path check in
        /// PlayingTrackChanged keeps the song that is still playing from being disposed.
        /// </summary>
        private void SetCurrentSong(Song i_NewSong)
        {
            if (CurrentlyPlayingSong != null)
            {
                CurrentlyPlayingSong.Dispose();
            }

            CurrentlyPlayingSong = i_NewSong;
        }

        public override void DisconnectFromService()
        {
            try
            {
                if (this.m_WMPRemote != null)
                {
                    // Unlike the connect path, this runs on the calling thread. If Disconnect
                    // throws, the error is logged and the state below is not changed.
                    this.m_WMPRemote.Disconnect();
                }

                // The state is set to Disconnected even when m_WMPRemote is null.
                this.PlayerConnectionState = ePlayerConnectionState.Disconnected;
            }
            catch (Exception ex)
            {
                s_Logger.HandleCatch(ex, "Failed in WMPRemote communication");
            }
        }


        public override void SetSoundVolume(int i_NewVolume)
        {
            // Volume and mute are sent only while the remote reports connected. Otherwise the call
            // does nothing.
            if (m_WMPRemote.IsConnected)
            {
                m_WMPRemote.Volume = i_NewVolume;
            }
        }

        public override void OpenMediaFolder(string i_Path)
        {
        }

        public override void Mute(bool i_IsMuted)
        {
            if (m_WMPRemote.IsConnected)
            {
                m_WMPRemote.Mute(i_IsMuted);
            }
        }

        public override int CurrentPosition
        {
            get
            {
                // The cast truncates toward zero, so a position of 12.9 gives 12.
                return (int)m_WMPRemote.SongPosition;
            }
        }

        /// <summary>
        /// The length is always read live from WMP, so the setter has nothing to store.
        /// </summary>
        public override int CurrentTrackLength
        {
            get
            {
                // Truncated by the same cast as CurrentPosition.
                return (int)m_WMPRemote.SongDuration;
            }
            set
            {
            }
        }

        /// <summary>
        /// The transport commands call the remote directly on the caller's thread, with no
        /// connection check and no async action.
        /// </summary>
        public override void Play()
        {
            m_WMPRemote.Play();
        }

        public override void Pause()
        {
            m_WMPRemote.Pause();
        }

        public override void NextSong()
        {
            m_WMPRemote.Next();
        }

        public override void PreviousSong()
        {
            m_WMPRemote.Prev();
        }

    }
}
