/*
 * Finds Winamp's install folder in the registry when constructed and, if it is missing, reports
 * NotInstalled after two seconds. ConnectToService sets Connecting, rechecks the install, then
 * creates a WinampRemote and connects on the async path. A sync action applies the result: when
 * connected, it subscribes five event handlers, copies the volume, sets Connected and pushes the
 * current track and play state. Each event handler posts its work through
 * m_Actions.RegisterSyncAction, so base-class state changes on the sync context.
 * DisconnectFromService removes the same five handlers before disconnecting and nulling the
 * remote.
 */
using Microsoft.Win32;
using IxneVia.BL.Interfaces.Synchronization;
using System;
using System.IO;
using System.Windows.Controls;
using Winamp;

using logger = IxneVia.Client.CommonUtils.Logging.LogHelper;

namespace IxneVia.Client.BL.MusicPlayerControllerAdapters
{
    /// <summary>
    /// Adapter for Winamp. It is found through the registry and driven through WinampRemote.
    /// </summary>
    public class WinampRemoteControlService : MusicPlayerControllerServiceBase<WinampRemoteControlService>
    {
        /// <summary>
        /// Filled from the default value of a registry key. IsInstalled is true for any non-empty
        /// string, and whether the folder exists is not checked.
        /// </summary>
        public string InstallDir { get; set; }
        public bool IsInstalled { get { return InstallDir != null && InstallDir.Length > 0; } }
        private static readonly CommonUtils.Logging.ILogger s_Logger = logger.GetLogger();
        /// <summary>
        /// Null until ConnectToService's async action creates it, and null again after
        /// DisconnectFromService. The handlers and commands test for null because of this.
        /// </summary>
        private WinampRemote m_WinampRemote;

        public WinampRemoteControlService(ISynchronizationContext i_SyncContext) : base(i_SyncContext)
        {
            // Runs at construction, so NotInstalled can be scheduled before ConnectToService is
            // ever called.
            checkInstallation();
        }

        /// <summary>
        /// Searches machine-wide keys first (native, then Wow6432Node), then falls back to the
        /// per-user keys. The default value of the key is taken as the folder.
        /// </summary>
        private void checkInstallation()
        {
            string installDir = null;
            // A key that exists but has no string default value leaves installDir null, which
            // sends the search on to the per-user step below.
            using (RegistryKey is386Key = Registry.LocalMachine.OpenSubKey(@"Software\Winamp"))
            {
                if (is386Key == null)
                {
                    using (RegistryKey is64Key = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Winamp"))
                    {
                        if (is64Key != null)
                        {
                            installDir = is64Key.GetValue(null) as String;
                        }
                    }
                }
                else
                {
                    installDir = is386Key.GetValue(null) as String;
                }
            }
            
            if (installDir == null)
            {
                // Reached only when neither machine-wide lookup produced a string.
                using (var is386Key = Registry.CurrentUser.OpenSubKey(@"Software\Winamp"))
                {
                    if (is386Key == null)
                    {
                        using (RegistryKey is64Key = Registry.CurrentConfig.OpenSubKey(@"Software\Wow6432Node\Winamp"))
                        {
                            if (is64Key != null)
                            {
                                installDir = is64Key.GetValue(null) as String;
                            }
                        }
                    }
                    else
                    {
                        installDir = is386Key.GetValue(null) as String;
                    }
                }
            }
            
            if (installDir != null)
            {
                InstallDir = installDir;
            }
            else
            {
                // When Winamp is not found, NotInstalled is reported after 2 seconds through the
                // sync context.
                m_Actions.RegisterAsyncAction(() =>
                {
                    System.Threading.Thread.Sleep(2000);
                    m_Actions.RegisterSyncAction(() =>
                    {
                        PlayerConnectionState = ePlayerConnectionState.Disconnected_NotInstalled;
                    });
                }, false);
            }
        }

        void VolumeChanged(object sender, EventArgs e)
        {
            m_Actions.RegisterSyncAction(delegate
            {
                if (m_WinampRemote != null)
                {
                    // The volume is copied unscaled, and SetSoundVolume passes its value straight
                    // through, so both directions share one range.
                    this.SoundVolume = m_WinampRemote.Volume;
                }
            });
         }
        
        /// <summary>
        /// Any connection state change is treated as a disconnect.
        /// </summary>
        void ConnectionStateChanged(object sender, EventArgs e)
        {
            m_Actions.RegisterSyncAction(delegate
            {
                this.PlayerConnectionState = ePlayerConnectionState.Disconnected_OtherReason;
            });
        }

        void PositionChanged(object sender, EventArgs e)
        {
            m_Actions.RegisterSyncAction(delegate
            {
            });
        }

        void PlayingTrackChanged(object sender, EventArgs e)
        {
            m_Actions.RegisterSyncAction(delegate
            {
                // Guards against a track event that is processed after DisconnectFromService has
                // set the remote to null.
                if (m_WinampRemote == null)
                {
                    return;
                }

                Song song;
                // A Song is built from the file only when the path is non-empty and exists on
                // disk. Otherwise an empty Song is used.
                if (m_WinampRemote.PlayingTrack.Filename == String.Empty || !File.Exists(m_WinampRemote.PlayingTrack.Filename))
                {
                    song = new Song();
                }
                else
                {
                    song = new Song(m_WinampRemote.PlayingTrack.Filename);
                }

                // The length is stored before the song is swapped, and both come from the same
                // PlayingTrack.
                CurrentTrackLength = m_WinampRemote.PlayingTrack.Length;
                SetCurrentSong(song);
                // Play state is read from the remote rather than assumed, because this handler is
                // also called at connect time.
                PlayerState = m_WinampRemote.IsPlaying ? ePlayerState.Playing : ePlayerState.NotPlaying;
            });
        }

        /// <summary>
        /// Disposes the previous song before replacing it.
        /// </summary>
        private void SetCurrentSong(Song i_NewSong)
        {
            if (CurrentlyPlayingSong != null)
            {
                CurrentlyPlayingSong.Dispose();
            }
            CurrentlyPlayingSong = i_NewSong;
        }

        void IsPlayingChangedEvent(object sender, EventArgs e)
        {
            m_Actions.RegisterSyncAction(delegate
            {
                if (m_WinampRemote != null)
                {
                    // Reads the live flag from the remote instead of any event data, so calling it
                    // with null arguments at connect time works the same.
                    this.PlayerState = m_WinampRemote.IsPlaying ? ePlayerState.Playing : ePlayerState.NotPlaying;
                }
            });
        }

        /// <summary>
        /// Same flow as the other adapters: Connecting, an install check, then an async connect
        /// with the result applied on the sync context.
        /// </summary>
        public override void ConnectToService()
        {
            this.PlayerConnectionState = ePlayerConnectionState.Connecting;
            // Retries a lookup that failed in the constructor, so a Winamp installed after
            // start-up is found. If it still fails, this second check schedules another delayed
            // NotInstalled, and the state stays Connecting until that runs.
            if (!IsInstalled)
            {
                checkInstallation();
                if (!IsInstalled)
                {
                    return;
                }
            }

            m_Actions.RegisterAsyncAction(() =>
                {
                    try
                    {
                        // A new remote is created on each connect attempt.
                        this.m_WinampRemote = new WinampRemote();
                        s_Logger.LogInfo("Connecting to Winamp");
                        this.m_WinampRemote.Connect();
                    }
                    catch (Exception ex)
                    {
                        s_Logger.LogInfo("Unable to connect to Winamp: " + ex);
                        System.Threading.Thread.Sleep(2000);
                        // If Winamp turns out to be running when this runs, nothing is set and
                        // PlayerConnectionState stays Connecting.
                        m_Actions.RegisterSyncAction(delegate
                        {
                            // Disconnect is reported only if Winamp is not running after the 2
                            // second wait.
                            if (m_WinampRemote == null || !m_WinampRemote.IsRunning())
                            {
                                this.PlayerConnectionState = ePlayerConnectionState.Disconnected_OtherReason;
                            }
                        });

                        return;
                    }

                    m_Actions.RegisterSyncAction(delegate
                    {
                        // Covers DisconnectFromService running between the connect and this sync
                        // action.
                        if (m_WinampRemote == null)
                        {
                            return;
                        }

                        // Only IsConnected and ConnectionFailed are handled. Any other
                        // ConnectionState leaves the state at Connecting, with no handlers
                        // attached.
                        if (m_WinampRemote.ConnectionState == WinampRemote.eConnectionState.IsConnected)
                        {
                            m_WinampRemote.IsPlayingChanged += IsPlayingChangedEvent;
                            m_WinampRemote.PlayingTrackChanged += PlayingTrackChanged;
                            m_WinampRemote.PositionChanged += PositionChanged;
                            m_WinampRemote.ConnectionStateChanged += ConnectionStateChanged;
                            m_WinampRemote.VolumeChanged += VolumeChanged;
                            // The initial volume uses the same unscaled value as the VolumeChanged
                            // handler.
                            SoundVolume = m_WinampRemote.Volume;
                            PlayerConnectionState = ePlayerConnectionState.Connected;
                            // Both handlers are called once so the current track and play state
                            // show right away on connect.
                            PlayingTrackChanged(this, null);
                            IsPlayingChangedEvent(this, null);
                        }
                        else if (m_WinampRemote.ConnectionState == WinampRemote.eConnectionState.ConnectionFailed)
                        {
                            s_Logger.LogWarning("Unable to connect to Winamp ");
                            // This sleep runs inside the sync action.
                            System.Threading.Thread.Sleep(2000);
                            PlayerConnectionState = ePlayerConnectionState.Disconnected_OtherReason;
                        }
                    });
                }, true);
        }

        public override void DisconnectFromService()
        {
            // Does nothing when no remote exists, so the connection state is left alone in that
            // case.
            if (m_WinampRemote != null)
            {
                // Removes exactly the five handlers attached in ConnectToService, before
                // Disconnect, so no handler is queued against a remote about to be nulled.
                m_WinampRemote.IsPlayingChanged -= IsPlayingChangedEvent;
                m_WinampRemote.PlayingTrackChanged -= PlayingTrackChanged;
                m_WinampRemote.PositionChanged -= PositionChanged;
                m_WinampRemote.ConnectionStateChanged -= ConnectionStateChanged;
                m_WinampRemote.VolumeChanged -= VolumeChanged;
                m_WinampRemote.Disconnect();
                m_WinampRemote = null;
                PlayerConnectionState = ePlayerConnectionState.Disconnected_VLCDisconnected;
            }
        }

        public override void SetSoundVolume(int i_NewVolume)
        {
            // The volume is forwarded unchanged, and only while the remote reports IsConnected.
            if (m_WinampRemote != null && m_WinampRemote.ConnectionState == WinampRemote.eConnectionState.IsConnected)
            {
                m_WinampRemote.SetVolume(i_NewVolume);
            }
        }

        public override void OpenMediaFolder(string i_Path)
        {
        }

        public override bool MuteFeatureAvailable
        {
            get { return false; }
        }

        public override void Mute(bool i_IsMuted)
        {
            // Mute and unmute are forwarded only while connected. Otherwise the call does nothing.
            if (m_WinampRemote != null && m_WinampRemote.ConnectionState == WinampRemote.eConnectionState.IsConnected)
            {
                if (i_IsMuted)
                {
                    m_WinampRemote.Mute();
                }
                else
                {
                    m_WinampRemote.UnMute();
                }
            }
        }

        public override int CurrentPosition
        {
            get
            {
                // Returns 0 when there is no remote or it is not connected.
                int currentPosition = 0;
                if (m_WinampRemote != null && m_WinampRemote.ConnectionState == WinampRemote.eConnectionState.IsConnected)
                {
                    currentPosition = m_WinampRemote.Position;
                }
                return currentPosition;
            }
        }

        /// <summary>
        /// Written by PlayingTrackChanged. Nothing clears it on disconnect, so it keeps the last
        /// track's length.
        /// </summary>
        public override int CurrentTrackLength
        {
            get;
            set;
        }

        /// <summary>
        /// Each command runs on the caller's thread and does nothing unless the remote exists and
        /// reports IsConnected.
        /// </summary>
        public override void Play()
        {
            if (m_WinampRemote != null && m_WinampRemote.ConnectionState == WinampRemote.eConnectionState.IsConnected)
            {
                m_WinampRemote.Play();
            }
        }

        public override void Pause()
        {
            if (m_WinampRemote != null && m_WinampRemote.ConnectionState == WinampRemote.eConnectionState.IsConnected)
            {
                m_WinampRemote.Pause();
            }
        }

        public override void NextSong()
        {
            if (m_WinampRemote != null && m_WinampRemote.ConnectionState == WinampRemote.eConnectionState.IsConnected)
            {
                m_WinampRemote.NextTrack();
            }
        }

        public override void PreviousSong()
        {
            if (m_WinampRemote != null && m_WinampRemote.ConnectionState == WinampRemote.eConnectionState.IsConnected)
            {
                m_WinampRemote.PreviousTrack();
            }
        }

    }
}
