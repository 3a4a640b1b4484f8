/*
 * Holds shared player state (current song, connection state, play state, volume), where each
 * property raises its matching event when its value changes, and leaves commands and connection
 * handling to subclasses. The constructor builds one ActionQueue on the given sync context.
 * Subclasses use it to run blocking work off that context and to queue state changes back onto it.
 * Any exception thrown by a queued action ends up in errorOccurred, which only logs it.
 */
using System;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.BL.Framework;

namespace IxneVia.Client.BL.MusicPlayerControllerAdapters
{
    /// <summary>
    /// Shared base for player adapters. T only names the action queue. Property getters and setters
    /// call CheckSync, so they must run on the queue's sync context.
    /// </summary>
    public abstract class MusicPlayerControllerServiceBase<T> : IMusicPlayerControllerService
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        /// <summary>
        /// Subclasses reach the queue through this field. Their player callbacks should change
        /// properties only inside sync actions, or CheckSync is hit on the wrong thread.
        /// </summary>
        protected readonly ActionQueue m_Actions;

        public MusicPlayerControllerServiceBase(ISynchronizationContext i_SyncContext)
        {
            // Exceptions raised by queued actions are logged here instead of propagating.
            m_Actions = new ActionQueue(i_SyncContext, typeof(T).Name, false);
            // The handler is attached before any subclass constructor body runs, so failures in
            // actions queued during construction are also logged.
            m_Actions.ThreadDispatcherUnhandledException += (sender, args) =>
            {
                errorOccurred(args.Exception);
            };
        }

        public event EventHandler IsPlayingChanged;

        /// <summary>
        /// Handlers run synchronously inside the property setter, so they execute on the sync
        /// context and can read other properties without tripping CheckSync.
        /// </summary>
        private void onIsPlayingChanged()
        {
            IsPlayingChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler CurrentlyPlayingChanged;

        private void onCurrentlyPlayingChanged()
        {
            CurrentlyPlayingChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The setter here never disposes the replaced song; any adapter that owns the song's
        /// lifetime must dispose it before assigning.
        /// </summary>
        private Song m_CurrentlyPlayingSong;
        public virtual Song CurrentlyPlayingSong
        {
            get
            {
                CheckSync();
                return m_CurrentlyPlayingSong;
            }
            set
            {
                CheckSync();
                // Change events fire only when the value actually differs, so setting the same
                // value repeatedly raises nothing.
                if (this.m_CurrentlyPlayingSong != value)
                {
                    m_CurrentlyPlayingSong = value;
                    onCurrentlyPlayingChanged();
                }
            }
        }

        public event EventHandler CurrentlyPlayingAlbumCoverPathChanged;

        /// <summary>
        /// Internal so other classes in the assembly can raise cover-path changes, which have no
        /// backing property here.
        /// </summary>
        internal void OnCurrentlyPlayingAlbumCoverPathChanged()
        {
            CurrentlyPlayingAlbumCoverPathChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler PlayerConnectionStateChanged;

        private void onPlayerConnectionStateChanged()
        {
            PlayerConnectionStateChanged?.Invoke(this, EventArgs.Empty );
        }

        private ePlayerConnectionState m_PlayerConnectionState;
        /// <summary>
        /// Until a subclass assigns it, the value is the enum's default, and no change event fires
        /// for that initial value.
        /// </summary>
        public virtual ePlayerConnectionState PlayerConnectionState
        {
            get
            {
                CheckSync();
                return m_PlayerConnectionState;
            }
            set
            {
                CheckSync();
                if (m_PlayerConnectionState != value)
                {
                    m_PlayerConnectionState = value;
                    onPlayerConnectionStateChanged();
                }
            }
        }

        public event EventHandler PlayerStateChanged;

        private void onPlayerStateChanged()
        {
            PlayerStateChanged?.Invoke(this, EventArgs.Empty);
        }

        private ePlayerState m_PlayerState;
        public virtual ePlayerState PlayerState
        {
            get
            {
                CheckSync();
                return m_PlayerState;
            }
            set
            {
                CheckSync();
                if (m_PlayerState != value)
                {
                    m_PlayerState = value;
                    onPlayerStateChanged();
                }
            }
        }

        public event EventHandler SoundVolumeChanged;

        private void onSoundVolumeChanged()
        {
            SoundVolumeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Public field bypasses CheckSync and the change event; write through SoundVolume instead.
        /// </summary>
        public int m_SoundVolume;
        public virtual int SoundVolume
        {
            get
            {
                CheckSync();
                return m_SoundVolume;
            }
            set
            {
                CheckSync();
                if (m_SoundVolume != value)
                {
                    m_SoundVolume = value;
                    onSoundVolumeChanged();
                }
            }
        }

        /// <summary>
        /// Requests a volume change from the player; SoundVolume should be updated from the
        /// player's own report.
        /// </summary>
        public abstract void SetSoundVolume(int i_NewVolume);

        /// <summary>
        /// Adapters override this to report that mute is unsupported. Callers should check it
        /// before offering mute, since Mute itself may still act.
        /// </summary>
        public virtual bool MuteFeatureAvailable
        {
            get
            {
                return true;
            }
        }

        public abstract void OpenMediaFolder(string i_Path);

        public abstract void Mute(bool i_IsMuted);

        /// <summary>
        /// The abstract members below carry no CheckSync, so each adapter chooses whether to read
        /// live player data or cached values.
        /// </summary>
        public abstract int CurrentPosition
        {
            get;
        }

        public abstract int CurrentTrackLength
        {
            set;
            get;
        }

        public abstract void ConnectToService();

        public abstract void DisconnectFromService();

        public abstract void Play();

        public abstract void Pause();

        public abstract void NextSong();

        public abstract void PreviousSong();

        /// <summary>
        /// Other classes in the assembly can queue work onto the same context and thread rules as
        /// the adapter through this accessor.
        /// </summary>
        internal ActionQueue Actions
        {
            get
            {
                return m_Actions;
            }
        }

        /// <summary>
        /// The failed action is neither retried nor reported to listeners. The connection and play
        /// state stay as they were before it threw.
        /// </summary>
        void errorOccurred(Exception e)
        {
            s_Logger.HandleCatch(e, "", false);
        }

        #region ISyncCheck
        /// <summary>
        /// The allowed thread is decided by the ActionQueue. This method is public, so code outside
        /// the class can assert it before touching adapter state.
        /// </summary>
        public void CheckSync()
        {
            m_Actions.CheckSync();
        }
        #endregion
    }
}
