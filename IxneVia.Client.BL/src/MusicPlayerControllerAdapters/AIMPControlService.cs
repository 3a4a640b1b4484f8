/*
 * Adapts the AIMP player's local HTTP remote interface to the shared music player controller base.
 * On construction and before each connect, it reads AIMP's open command from the registry to
 * decide whether AIMP is installed. ConnectToService creates the remote client and connects in an
 * async action. A sync action then subscribes to the remote's events and pulls the current volume,
 * track and playing state. Every remote event is re-posted through m_Actions as a sync action, so
 * properties such as PlayerState and CurrentlyPlayingSong change only inside sync actions. Player
 * commands are forwarded only while a remote exists and reports Connected; otherwise they do
 * nothing.
 */
using AIMPHttpRemote;
using System;
using System.Linq;
using Microsoft.Win32;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.BL.Utils;
using System.Threading;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Web;
using IxneVia.Client.BL.Framework;
using IxneVia.BL.Interfaces.Synchronization;

namespace IxneVia.Client.BL.MusicPlayerControllerAdapters
{
    public class AIMPControlService : MusicPlayerControllerServiceBase<AIMPControlService>
    {
        private const string k_AIMPHost = "localhost";
        private const int k_AIMPPort = 38475;

        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        public AIMPControlService(ISynchronizationContext i_SyncContext) : base(i_SyncContext)
        {
            checkAIMPInstallation();
        }

        /// <summary>
        /// Tries the native registry path first and the Wow6432Node path only when the first key is
        /// absent, taking the key's default value. A null value leaves the install path unset and,
        /// after a delay, reports Disconnected_NotInstalled.
        /// </summary>
        private void checkAIMPInstallation()
        {
            string exePath = "c:\\";
            using (RegistryKey pRoot = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\Media\AIMP\shell\open\command"))
            {
                if (pRoot == null)
                {
                    using (RegistryKey pRootWow = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Clients\Media\AIMP\shell\open\command"))
                    {
                        if (pRootWow != null)
                        {
                            exePath = pRootWow.GetValue(null) as string;
                        }
                    }
                }
                else
                {
                    exePath = pRoot.GetValue(null) as string;
                }
            }

            if (exePath != null)
            {
                AIMPInstallDir = exePath;
            }
            else
            {
                m_Actions.RegisterAsyncAction(() =>
                {
                    Thread.Sleep(2000);
                    //Sleeping cause this event can happen even from first plarerconnectionstate (cause of call from constructor) before the connection server has created.
                    m_Actions.RegisterSyncAction(() => PlayerConnectionState = ePlayerConnectionState.Disconnected_NotInstalled);
                }, false);
            }
        }

        public string AIMPInstallDir
        {
            get;
            set;
        }

        public bool AIMPInstalled
        {
            get
            {
                // Any non-empty install path counts as installed; nothing on disk is checked.
                return !string.IsNullOrEmpty(AIMPInstallDir);
            }
        }

        /// <summary>
        /// Null whenever not connected: it is set in the async connect action and cleared by
        /// DisconnectFromService, which is why every handler re-checks it inside its sync action.
        /// </summary>
        private AIMPHttpRemote.AIMPRemote m_AIMPRemote;
        /// <summary>
        /// Kept up to date by the PositionChanged handler.
        /// </summary>
        private int m_CurrentPosition;

        private void m_AIMPRemote_VolumeChanged(object sender, EventArgs e)
        {
            m_Actions.RegisterSyncAction(() => { if (m_AIMPRemote != null) { SoundVolume = m_AIMPRemote.Volume; } });
        }

        private void m_AIMPRemote_AIMPConnectionStateChanged(object sender, EventArgs e)
        {
            m_Actions.RegisterSyncAction(() =>
            {
                if (m_AIMPRemote != null && m_AIMPRemote.AIMPConnectionState == eAIMPConnectionState.Disconnected)
                {
                    PlayerConnectionState = ePlayerConnectionState.Disconnected_AIMPDisconnected;
                }
            });
        }

        private void m_AIMPRemote_PositionChanged(object sender, EventArgs e)
        {
            m_Actions.RegisterSyncAction(() => { if (m_AIMPRemote != null) { m_CurrentPosition = m_AIMPRemote.Position; } });
        }

        /// <summary>
        /// Builds a new Song carrying only the track title, stores the track length, then replaces
        /// the current song. ConnectToService also calls this directly with null arguments to load
        /// the track already playing.
        /// </summary>
        private void m_AIMPRemote_PlayingTrackChanged(object sender, EventArgs e)
        {
            m_Actions.RegisterSyncAction(() =>
            {
                if (m_AIMPRemote == null)
                {
                    return;
                }

                Song song = new Song();
                song.Title = m_AIMPRemote.PlayingTrack.Title;

                CurrentTrackLength = m_AIMPRemote.PlayingTrack.Length;

                setCurrentSong(song);
            });
        }

        /// <summary>
        /// The previous song is disposed before it is replaced, so only the current instance is
        /// held.
        /// </summary>
        private void setCurrentSong(Song i_NewSong)
        {
            if (CurrentlyPlayingSong != null)
            {
                CurrentlyPlayingSong.Dispose();
            }
            CurrentlyPlayingSong = i_NewSong;
        }

        /// <summary>
        /// Maps the remote's playing flag to DoPlay when true and DontPlay when false.
        /// </summary>
        private void m_AIMPRemote_IsPlayingChanged(object sender, EventArgs e)
        {
            m_Actions.RegisterSyncAction(() => { if (m_AIMPRemote != null) { PlayerState = m_AIMPRemote.IsPlaying ? ePlayerState.DoPlay : ePlayerState.DontPlay; } });
        }

        /// <summary>
        /// State moves to Connecting before the install check. When the check still finds no
        /// install path, the method returns and the delayed Disconnected_NotInstalled from
        /// checkAIMPInstallation follows.
        /// </summary>
        public override void ConnectToService()
        {
            PlayerConnectionState = ePlayerConnectionState.Connecting;
            if (!AIMPInstalled)
            {
                checkAIMPInstallation();
                if (!AIMPInstalled)
                {
                    return;
                }
            }

            m_Actions.RegisterAsyncAction(() =>
            {
                try
                {
                    // A new remote is created on each attempt. A failed Connect is logged and
                    // followed by a short wait before Disconnected_AIMPDisconnected is reported.
                    m_AIMPRemote = new AIMPHttpRemote.AIMPRemote();

                    s_Logger.LogInfo("Connecting to AIMP web interface at http://localhost:" + k_AIMPPort);
                    m_AIMPRemote.Connect(k_AIMPPort, k_AIMPHost);
                }
                catch (Exception e)
                {
                    s_Logger.LogInfo("Unable to connect to AIMP: " + e);
                    Thread.Sleep(2000);
                    m_Actions.RegisterSyncAction(() =>
                    {
                        PlayerConnectionState = ePlayerConnectionState.Disconnected_AIMPDisconnected;
                    });

                    return;
                }

                // Subscription happens only if the remote reports Connected when this sync action
                // runs. Handlers are attached before the initial pulls, so a change that arrives
                // between them still reaches a handler.
                m_Actions.RegisterSyncAction(() =>
                {
                    if (m_AIMPRemote != null && m_AIMPRemote.AIMPConnectionState == eAIMPConnectionState.Connected)
                    {
                        m_AIMPRemote.IsPlayingChanged += m_AIMPRemote_IsPlayingChanged;
                        m_AIMPRemote.PlayingTrackChanged += m_AIMPRemote_PlayingTrackChanged;
                        m_AIMPRemote.PositionChanged += m_AIMPRemote_PositionChanged;
                        m_AIMPRemote.AIMPConnectionStateChanged += m_AIMPRemote_AIMPConnectionStateChanged;
                        m_AIMPRemote.VolumeChanged += m_AIMPRemote_VolumeChanged;

                        SoundVolume = m_AIMPRemote.Volume;

                        PlayerConnectionState = ePlayerConnectionState.Connected;
                        //get current data
                        m_AIMPRemote_PlayingTrackChanged(this, null);
                        m_AIMPRemote_IsPlayingChanged(this, null);
                    }
                });
            }, true);
        }

        /// <summary>
        /// Handlers are detached before Disconnect, so the closing connection cannot call back into
        /// this object. With no remote, the call does nothing and the state is left unchanged.
        /// </summary>
        public override void DisconnectFromService()
        {
            if (m_AIMPRemote != null)
            {
                m_AIMPRemote.IsPlayingChanged -= m_AIMPRemote_IsPlayingChanged;
                m_AIMPRemote.PlayingTrackChanged -= m_AIMPRemote_PlayingTrackChanged;
                m_AIMPRemote.PositionChanged -= m_AIMPRemote_PositionChanged;
                m_AIMPRemote.AIMPConnectionStateChanged -= m_AIMPRemote_AIMPConnectionStateChanged;
                m_AIMPRemote.VolumeChanged -= m_AIMPRemote_VolumeChanged;

                m_AIMPRemote.Disconnect();
                m_AIMPRemote = null;

                PlayerConnectionState = ePlayerConnectionState.Disconnected_AIMPDisconnected;
            }
        }

        /// <summary>
        /// No volume is stored here; SoundVolume follows later through the VolumeChanged handler.
        /// </summary>
        public override void SetSoundVolume(int i_NewVolume)
        {
            if (m_AIMPRemote != null && m_AIMPRemote.AIMPConnectionState == eAIMPConnectionState.Connected)
            {
                m_AIMPRemote.SetVolume(i_NewVolume);
            }
        }

        public override void OpenMediaFolder(string i_Path)
        {
            //no option to do that in AIMP ...
        }

        public override bool MuteFeatureAvailable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Chooses Mute or UnMute from the flag; the call is ignored when not connected.
        /// </summary>
        public override void Mute(bool i_IsMuted)
        {
            if (m_AIMPRemote != null && m_AIMPRemote.AIMPConnectionState == eAIMPConnectionState.Connected)
            {
                if (i_IsMuted)
                {
                    m_AIMPRemote.Mute();
                }
                else
                {
                    m_AIMPRemote.UnMute();
                }
            }
        }

        /// <summary>
        /// Reads the live position from the remote rather than m_CurrentPosition, and returns 0
        /// when not connected.
        /// </summary>
        public override int CurrentPosition
        {
            get
            {
                int currentPosition = 0;
                if (m_AIMPRemote != null && m_AIMPRemote.AIMPConnectionState == eAIMPConnectionState.Connected)
                {
                    currentPosition = m_AIMPRemote.Position;
                }
                return currentPosition;
            }
        }

        /// <summary>
        /// Set from the playing track's Length in the track change handler; it keeps its last value
        /// after a disconnect.
        /// </summary>
        public override int CurrentTrackLength
        { 
            get;
            set;
        }

        /// <summary>
        /// Play, Pause, NextSong and PreviousSong share the same guard, so commands sent while
        /// connecting or disconnected are dropped without error.
        /// </summary>
        public override void Play()
        {
            if (m_AIMPRemote != null && m_AIMPRemote.AIMPConnectionState == eAIMPConnectionState.Connected)
            {
                m_AIMPRemote.Play();
            }
        }

        public override void Pause()
        {
            if (m_AIMPRemote != null && m_AIMPRemote.AIMPConnectionState == eAIMPConnectionState.Connected)
            {
                m_AIMPRemote.Pause();
            }
        }

        public override void NextSong()
        {
            if (m_AIMPRemote != null && m_AIMPRemote.AIMPConnectionState == eAIMPConnectionState.Connected)
            {
                m_AIMPRemote.NextTrack();
            }
        }

        public override void PreviousSong()
        {
            if (m_AIMPRemote != null && m_AIMPRemote.AIMPConnectionState == eAIMPConnectionState.Connected)
            {
                m_AIMPRemote.PreviousTrack();
            }
        }
    }
}
