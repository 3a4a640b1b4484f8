/*
 * Connects the player-controller base class to a VLC instance running on the local machine through
 * VLC's HTTP remote interface. The constructor looks for VLC in the registry. ConnectToService
 * reads the port from the user's vlcrc file, replaces a commented password line with a random one
 * and then reads the password back. It connects on a background action and then, on the sync
 * context, subscribes to the remote's events. Event handlers queue sync actions that copy volume,
 * track, position and play state into base-class properties, while command methods send play,
 * pause, next and previous on background actions.
 */
using IxneVia.BL.Interfaces.Synchronization;
using System;
using System.Linq;
using Microsoft.Win32;
using VLCHttpRemote;
using IxneVia.Client.BL.Framework;
using System.IO;
using System.Security.Cryptography;

using logger = IxneVia.Client.CommonUtils.Logging.LogHelper;

namespace IxneVia.Client.BL.MusicPlayerControllerAdapters
{
    public class VLCRemoteControlService : MusicPlayerControllerServiceBase<VLCRemoteControlService>
    {
        /// <summary>
        /// Default registry value of the VLC key, or null when neither registry location exists.
        /// </summary>
        public string VLCInstallDir { get; set; }
        /// <summary>
        /// True only for a non-null, non-empty install directory, so an empty registry value counts
        /// as not installed.
        /// </summary>
        public bool VLCInstalled { get { return VLCInstallDir != null && VLCInstallDir.Length > 0; } }
        /// <summary>
        /// Fallback port used when vlcrc is missing or has no http-port line; a parsed value
        /// overwrites it.
        /// </summary>
        private int m_VLCPort = 8080;
        /// <summary>
        /// Fallback password used when vlcrc has no http-password line.
        /// </summary>
        private string m_VLCPassword = "123";
        private const string k_VLCHost = "localhost";

        private static readonly CommonUtils.Logging.ILogger s_Logger = logger.GetLogger();

        /// <summary>
        /// Null until the background connect creates it, and set back to null by
        /// DisconnectFromService; queued actions re-check it for this reason.
        /// </summary>
        private VLCRemote m_VLCRemote;

        private int m_CurrentPosition;

        public VLCRemoteControlService(ISynchronizationContext i_SyncContext) : base(i_SyncContext)
        {
            // Runs on construction so VLCInstalled is known before the first connect attempt.
            checkVLCInstallation();
        }

        /// <summary>
        /// Scans vlcrc line by line and stops at the first line starting with "http-port" or
        /// "#http-port", so a commented default still supplies the port. For example,
        /// "http-port=9090" splits on '=' into two parts and sets the port to 9090. A line with no
        /// '=' leaves the port unchanged, and all I/O errors are logged rather than thrown.
        /// </summary>
        private void tryFetchVLCWebInterfaceAddressAndPort()
        {
            string appdataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "vlc");
            string settingsFile = Path.Combine(appdataFolder, "vlcrc");

            try
            {
                if (File.Exists(settingsFile))
                {
                    using (StreamReader reader = new StreamReader(settingsFile))
                    {
                        string lineText;
                        while ((lineText = reader.ReadLine()) != null)
                        {
                            lineText = lineText.Trim();

                            if (lineText.StartsWith("#http-port") || lineText.StartsWith("http-port"))
                            {
                                string[] splitted = lineText.Split('=');
                                if (splitted.Length > 1 && !int.TryParse(splitted[1], out m_VLCPort))
                                {
                                    s_Logger.LogInfo("Unable to find parse vlc port from settings at line: " + lineText);
                                }

                                break;
                            }
                        }
                    }
                }
                else
                {
                    s_Logger.LogInfo("Unable to find vlc settings file at: " + settingsFile);
                }
            }
            catch (Exception ex)
            {
                s_Logger.HandleCatch(ex, "Unable to parse VLC Settings file");
            }
        }

        /// <summary>
        /// Takes the text after the first '=' on the first line starting with "http-password=" or
        /// "#http-password=". For example, "http-password=abc" gives "abc". If no such line exists,
        /// the previous value stays.
        /// </summary>
        private void tryFetchVLCWebInterfacePassword()
        {
            string appdataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "vlc");
            string settingsFile = Path.Combine(appdataFolder, "vlcrc");

            try
            {
                if (File.Exists(settingsFile))
                {
                    using (StreamReader reader = new StreamReader(settingsFile))
                    {
                        string lineText;
                        while ((lineText = reader.ReadLine()) != null)
                        {
                            lineText = lineText.Trim();

                            if (lineText.StartsWith("#http-password=") || lineText.StartsWith("http-password="))
                            {
                                string[] splitted = lineText.Split('=');
                                if (splitted.Length > 1)
                                {
                                    m_VLCPassword = splitted[1];
                                }

                                break;
                            }
                        }
                    }
                }
                else
                {
                    s_Logger.LogInfo("Unable to find vlc settings file at: " + settingsFile);
                }
            }
            catch (Exception ex)
            {
                s_Logger.HandleCatch(ex, "Unable to parse VLC Settings file");
            }
        }

        /// <summary>
        /// Turns every commented "#http-password=" entry into an active "http-password=" line with
        /// a newly generated random password. This
        /// runs before tryFetchVLCWebInterfacePassword so that the read sees the rewritten line.
        /// </summary>
        private void trySetVLCWebInterfacePassword()
        {
            string appdataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "vlc");
            string settingsFile = Path.Combine(appdataFolder, "vlcrc");
            try
            {
                if (File.Exists(settingsFile))
                {
                    string text = File.ReadAllText(settingsFile);
                    if (text.Contains("#http-password="))
                    {
                        text = text.Replace("#http-password=", "http-password=" + generateVLCPassword());
                        File.WriteAllText(settingsFile, text);
                    }
                }
                else
                {
                    s_Logger.LogInfo("Unable to find vlc settings file at: " + settingsFile);
                }
            }
            catch (Exception ex)
            {
                s_Logger.HandleCatch(ex, "Unable to parse VLC Settings file");
            }
        }

        /// <summary>
        /// Fills 16 bytes from a cryptographic random generator and formats them as hex without
        /// dashes, giving a 32-character uppercase string.
        /// </summary>
        private static string generateVLCPassword()
        {
            byte[] bytes = new byte[16];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }

            return BitConverter.ToString(bytes).Replace("-", "");
        }

        private void checkVLCInstallation()
        {
            string vlcLocation = null;
            // Checks the native registry view first; the Wow6432Node path is tried only when the
            // first key is absent.
            using (RegistryKey is386Key = Registry.LocalMachine.OpenSubKey(@"Software\VideoLan\VLC"))
            {
                if (is386Key == null)
                {
                    using (RegistryKey is64Key = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\VideoLan\VLC"))
                    {
                        if (is64Key != null)
                        {
                            vlcLocation = is64Key.GetValue(null) as String;
                        }
                    }
                }
                else
                {
                    vlcLocation = is386Key.GetValue(null) as String;
                }
            }

            if (vlcLocation != null)
            {
                VLCInstallDir = vlcLocation;
            }
            else
            {
                // When VLC is not found, the NotInstalled state is set on the sync context after a
                // two-second wait on a background action, not immediately.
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

        /// <summary>
        /// VLC volume is divided by 2.56 to get the 0–100 scale used by SoundVolume. For example,
        /// 128 becomes 50. If SoundVolume is 47, the difference of 3 is not more than 5, so it is
        /// left unchanged.
        /// </summary>
        private void m_VLCRemote_VolumeChanged(object sender, EventArgs e)
        {
            m_Actions.RegisterSyncAction(() =>
                {
                    // The event can be queued just before DisconnectFromService clears the remote,
                    // so the action may find it null.
                    if (m_VLCRemote == null)
                    {
                        return;
                    }

                    int newVolume = (int)(m_VLCRemote.Volume / 2.56);
                    if (Math.Abs(SoundVolume - newVolume) > 5)
                    {
                        SoundVolume = newVolume;
                    }
                });
        }

        void m_VLCRemote_VLCConnectionStateChanged(object sender, EventArgs e)
        {
            m_Actions.RegisterSyncAction(() =>
                {
                    // Only the error state is acted on here; other connection-state changes are
                    // ignored.
                    if (m_VLCRemote != null && m_VLCRemote.VLCConnectionState == eVLCConnectionState.STATE_ERROR)
                    {
                        this.PlayerConnectionState = ePlayerConnectionState.Disconnected_VLCDisconnected;
                    }
                });
        }

        private void m_VLCRemote_PositionChanged(object sender, EventArgs e)
        {
            m_Actions.RegisterSyncAction(() =>
                {
                    if (m_VLCRemote != null)
                    {
                        m_CurrentPosition = m_VLCRemote.Position;
                    }
                });
        }

        /// <summary>
        /// Builds a new Song from the remote's current track and replaces the current one. The
        /// title falls back to the file name when it is empty, and the cover path is set only for a
        /// non-empty artwork URI. Any track change also marks the player as Playing.
        /// </summary>
        void m_VLCRemote_PlayingTrackChanged(object sender, EventArgs e)
        {
            m_Actions.RegisterSyncAction(() =>
                {
                    if (m_VLCRemote == null)
                    {
                        return;
                    }

                    Song newPlayingSong = new Song();
                    newPlayingSong.Artist = m_VLCRemote.PlayingTrack.Artist;
                    newPlayingSong.Album = m_VLCRemote.PlayingTrack.Album;
                    if (!String.IsNullOrEmpty(m_VLCRemote.PlayingTrack.Title))
                    {
                        newPlayingSong.Title = m_VLCRemote.PlayingTrack.Title;
                    }
                    else
                    {
                        newPlayingSong.Title = m_VLCRemote.PlayingTrack.Filename;
                    }

                    if (!String.IsNullOrEmpty(m_VLCRemote.PlayingTrack.ArtworkUri))
                    {
                        newPlayingSong.AlbumCoverPath = m_VLCRemote.PlayingTrack.ArtworkUri;
                    }

                    CurrentTrackLength = m_VLCRemote.PlayingTrack.Length;
                    setCurrentSong(newPlayingSong);
                    PlayerState = ePlayerState.Playing;
                });
        }

        /// <summary>
        /// Disposes the previous song before the reference is replaced, so the old instance must
        /// not be used after this call.
        /// </summary>
        private void setCurrentSong(Song i_NewSong)
        {
            if (CurrentlyPlayingSong != null)
            {
                CurrentlyPlayingSong.Dispose();
            }

            CurrentlyPlayingSong = i_NewSong;
        }

        void m_VLCRemote_IsPlayingChanged(object sender, EventArgs e)
        {
            m_Actions.RegisterSyncAction(() =>
                {
                    if (m_VLCRemote != null)
                    {
                        this.PlayerState = m_VLCRemote.IsPlaying ? ePlayerState.Playing : ePlayerState.NotPlaying;
                    }
                });
        }

        /// <summary>
        /// The state becomes Connecting first. If the registry check still finds no VLC, the method
        /// returns there, and the queued action from checkVLCInstallation later sets NotInstalled.
        /// </summary>
        public override void ConnectToService()
        {
            this.PlayerConnectionState = ePlayerConnectionState.Connecting;
            if (!VLCInstalled)
            {
                checkVLCInstallation();
                if (!VLCInstalled)
                {
                    return;
                }
            }

            m_Actions.RegisterAsyncAction(() =>
                {
                    try
                    {
                        // Order matters: the password rewrite must come before the password read
                        // so the read picks up the newly generated value instead of a commented
                        // one.
                        tryFetchVLCWebInterfaceAddressAndPort();
                        trySetVLCWebInterfacePassword();
                        tryFetchVLCWebInterfacePassword();

                        this.m_VLCRemote = new VLCRemote();
                        s_Logger.LogInfo("Connecting to vlc web interface at http://localhost:" + m_VLCPort);
                        // Any exception from config reading or Connect falls into the catch, which
                        // waits two seconds and then reports VLCDisconnected on the sync context.
                        this.m_VLCRemote.Connect(this.m_VLCPort, k_VLCHost, m_VLCPassword);
                    }
                    catch (Exception ex)
                    {
                        s_Logger.LogInfo("Unable to connect to VLC: " + ex);
                        System.Threading.Thread.Sleep(2000);
                        m_Actions.RegisterSyncAction(delegate
                        {
                            this.PlayerConnectionState = ePlayerConnectionState.Disconnected_VLCDisconnected;
                        });

                        return;
                    }

                    m_Actions.RegisterSyncAction(() =>
                    {
                        // Handlers are attached and the state becomes Connected only if Connect
                        // left the remote in STATE_CONNECTED when this sync action runs.
                        if (m_VLCRemote != null && m_VLCRemote.VLCConnectionState == eVLCConnectionState.STATE_CONNECTED)
                        {
                            m_VLCRemote.IsPlayingChanged += m_VLCRemote_IsPlayingChanged;
                            m_VLCRemote.PlayingTrackChanged += m_VLCRemote_PlayingTrackChanged;
                            m_VLCRemote.PositionChanged += m_VLCRemote_PositionChanged;
                            m_VLCRemote.VLCConnectionStateChanged += m_VLCRemote_VLCConnectionStateChanged;
                            m_VLCRemote.VolumeChanged += m_VLCRemote_VolumeChanged;
                            // Initial volume uses the same 2.56 divisor as the volume handler; for
                            // example, VLC volume 256 gives 100.
                            SoundVolume = (int)(this.m_VLCRemote.Volume / 2.56);
                            PlayerConnectionState = ePlayerConnectionState.Connected;
                            if (m_VLCRemote.IsPlaying)
                            {
                                // Calling the handlers directly seeds the current song and play
                                // state, since no change event fires for a track already playing.
                                // They queue further sync actions, which run after this one.
                                m_VLCRemote_PlayingTrackChanged(this, null);
                                m_VLCRemote_IsPlayingChanged(this, null);
                            }
                        }
                    });
                }, true);
        }

        /// <summary>
        /// Does nothing when no remote exists. Handlers are detached before Disconnect, and the
        /// field is cleared, so queued handler actions see null and skip.
        /// </summary>
        public override void DisconnectFromService()
        {
            if (m_VLCRemote != null)
            {
                m_VLCRemote.IsPlayingChanged -= m_VLCRemote_IsPlayingChanged;
                m_VLCRemote.PlayingTrackChanged -= m_VLCRemote_PlayingTrackChanged;
                m_VLCRemote.PositionChanged -= m_VLCRemote_PositionChanged;
                m_VLCRemote.VLCConnectionStateChanged -= m_VLCRemote_VLCConnectionStateChanged;
                m_VLCRemote.VolumeChanged -= m_VLCRemote_VolumeChanged;
                m_VLCRemote.Disconnect();
                m_VLCRemote = null;
                PlayerConnectionState = ePlayerConnectionState.Disconnected_VLCDisconnected;
            }
        }

        /// <summary>
        /// Converts the 0–100 value to VLC's scale by multiplying by 2.56. For example, 50 gives
        /// 128. The remote is only told when its volume differs by more than 5, so a VLC volume of
        /// 130 would be left as is.
        /// </summary>
        public override void SetSoundVolume(int i_NewVolume)
        {
            if (m_VLCRemote != null && m_VLCRemote.VLCConnectionState == eVLCConnectionState.STATE_CONNECTED)
            {
                int newVolume = (int)(i_NewVolume * 2.56);

                if (Math.Abs(m_VLCRemote.Volume - newVolume) > 5)
                {
                    m_VLCRemote.SetVolume(newVolume);
                }
            }
        }

        public override void OpenMediaFolder(string i_Path)
        {
        }

        public override bool MuteFeatureAvailable
        {
            get { return false; }
        }

        /// <summary>
        /// Sends Mute or UnMute only while connected; otherwise the call has no effect.
        /// </summary>
        public override void Mute(bool i_IsMuted)
        {
            if (m_VLCRemote != null && m_VLCRemote.VLCConnectionState == eVLCConnectionState.STATE_CONNECTED)
            {
                if (i_IsMuted)
                {
                    m_VLCRemote.Mute();
                }
                else
                {
                    m_VLCRemote.UnMute();
                }
            }
        }

        /// <summary>
        /// Reads the position live from the remote rather than from the value stored by the
        /// position handler. It returns 0 whenever there is no connected remote.
        /// </summary>
        public override int CurrentPosition
        {
            get
            {
                int position = 0;
                if (m_VLCRemote != null && m_VLCRemote.VLCConnectionState == eVLCConnectionState.STATE_CONNECTED)
                {
                    position = (int)m_VLCRemote.Position;
                }

                return position;
            }
        }

        /// <summary>
        /// Set from the playing track's length each time the track-change handler runs.
        /// </summary>
        public override int CurrentTrackLength
        {
            get;
            set;
        }

        /// <summary>
        /// Connection is checked before queuing and again inside the background action, because a
        /// disconnect can happen in between. Pause, NextSong and PreviousSong follow the same
        /// pattern.
        /// </summary>
        public override void Play()
        {
            if (m_VLCRemote != null && m_VLCRemote.VLCConnectionState == eVLCConnectionState.STATE_CONNECTED)
            {
                m_Actions.RegisterAsyncAction(() =>
                    {
                        if (m_VLCRemote != null && m_VLCRemote.VLCConnectionState == eVLCConnectionState.STATE_CONNECTED)
                        {
                            m_VLCRemote.Play();
                        }

                    });
            }
        }

        public override void Pause()
        {
            if (m_VLCRemote != null && m_VLCRemote.VLCConnectionState == eVLCConnectionState.STATE_CONNECTED)
            {
                m_Actions.RegisterAsyncAction(() =>
                {
                    if (m_VLCRemote != null && m_VLCRemote.VLCConnectionState == eVLCConnectionState.STATE_CONNECTED)
                    {
                        m_VLCRemote.Pause();
                    }
                });
            }
        }

        public override void NextSong()
        {
            if (m_VLCRemote != null && m_VLCRemote.VLCConnectionState == eVLCConnectionState.STATE_CONNECTED)
            {
                m_Actions.RegisterAsyncAction(() =>
                {
                    if (m_VLCRemote != null && m_VLCRemote.VLCConnectionState == eVLCConnectionState.STATE_CONNECTED)
                    {
                        m_VLCRemote.NextTrack();
                    }
                });
            }
        }

        public override void PreviousSong()
        {
            if (m_VLCRemote != null && m_VLCRemote.VLCConnectionState == eVLCConnectionState.STATE_CONNECTED)
            {
                m_Actions.RegisterAsyncAction(() =>
                {
                    if (m_VLCRemote != null && m_VLCRemote.VLCConnectionState == eVLCConnectionState.STATE_CONNECTED)
                    {
                        m_VLCRemote.PreviousTrack();
                    }
                });
            }
        }
    }
}
