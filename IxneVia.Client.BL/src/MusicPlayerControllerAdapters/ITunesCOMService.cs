/*
 * Drives a running iTunes instance through its COM automation interface and mirrors its state into
 * the base controller's properties. ConnectToService creates the iTunesApp object inside an action
 * given to m_Actions.RegisterAsyncAction. It then uses RegisterSyncAction to subscribe the four
 * COM event handlers and to seed the current song, track length, volume and play state. Each
 * handler reads the track data when its event arrives and applies it through RegisterSyncAction.
 * Artwork is saved to the album-art cache folder in a separate async action. The command methods
 * call iTunes directly; on a COM exception they log it and set the connection state to
 * Disconnected_OtherReason.
 */
using System;
using System.Linq;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.CommonUtils.Logging;
using iTunesLib;
using System.IO;
using IxneVia.Client.BL.Managers;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.CommonUtils;

namespace IxneVia.Client.BL.MusicPlayerControllerAdapters
{
    public class ITunesCOMService :
		MusicPlayerControllerServiceBase<ITunesCOMService>
	{
		private static readonly ILogger s_Logger = LogHelper.GetLogger();
		/// <summary>
		/// Stays null until ConnectToService creates it and is set back to null by
		/// DisconnectFromService; every command and property below checks it for null and does
		/// nothing when it is null.
		/// </summary>
		private iTunesApp m_iTunes;

		public ITunesCOMService(ISynchronizationContext i_SyncContext)
			: base(i_SyncContext)
		{
		}

		/// <summary>
		/// Only ever moves the state to Paused; the Playing state comes from the play and
		/// track-changed handlers.
		/// </summary>
		void m_iTunes_OnPlayerStopEvent(object iTrack)
		{
			m_Actions.RegisterSyncAction(() =>
			{
				// stop event is also called when song is changed, so we'll verify that we are indeed stopped
				if (m_iTunes.PlayerState != ITPlayerState.ITPlayerStatePlaying)
				{
					PlayerState = ePlayerState.Paused;
				}
			});
		}

		void m_iTunes_OnPlayerPlayEvent(object i_Track)
		{
			// The track fields are read here, at event time, so the registered action builds the
			// Song from the values that came with the event, whenever that action runs.
			string artist = ((IITTrack)i_Track).Artist;
			string name = ((IITTrack)i_Track).Name;
			IITTrack track = (IITTrack)i_Track;
			int duration = track.Duration;
			string album = track.Album;
			
			m_Actions.RegisterSyncAction(() =>
			{
				Song newSong = new Song();
				newSong.Artist = artist;
				newSong.Album = album;
				newSong.Title = name;
				CurrentTrackLength = duration;
				setCurrentSong(newSong);
				this.PlayerState = ePlayerState.Playing;
				// Any exception while reading or saving artwork is swallowed, so the song, length
				// and Playing state set above are kept even when the artwork fails.
				try
				{
					// Do we have artwork?
					if (track.Artwork != null && track.Artwork.Count > 0)
					{
						getArtworkFromITunesAsync(newSong, track);
					} 
				}
				catch 
				{
				}
			});
		}

		/// <summary>
		/// Saves only the first artwork item, because of the break after it, as "&lt;cache
		/// folder&gt;/&lt;AlbumArtKey&gt;.png". For Album "A" and Artist "B" the file is "A_B.png",
		/// so songs with the same album and artist write to the same file. Once the file is
		/// written, AlbumCoverPath is set and the change notification is raised through a sync
		/// action.
		/// </summary>
		private void getArtworkFromITunesAsync(Song i_Song, IITTrack i_Track)
		{
			m_Actions.RegisterAsyncAction(() =>
			{
				// Count is checked again inside the async action because the track's artwork is
				// read again at the moment the action runs.
				if (i_Track.Artwork.Count > 0)
				{
					ensureIxneviaCacheFolder();
					string fileName = Path.Combine(SettingsManager.AlbumArtCacheFolder, i_Song.AlbumArtKey + ".png");
					foreach (IITArtwork iTunesMusicSongArtwork in i_Track.Artwork)
					{
						iTunesMusicSongArtwork.SaveArtworkToFile(fileName);
						break;
					}

					m_Actions.RegisterSyncAction(() =>
					{
						i_Song.AlbumCoverPath = fileName;
						OnCurrentlyPlayingAlbumCoverPathChanged();
					});
				}
			});
		}

		/// <summary>
		/// A failure to create the folder is logged and not rethrown, so the SaveArtworkToFile call
		/// that follows still runs.
		/// </summary>
		private void ensureIxneviaCacheFolder()
		{
			if (!Directory.Exists(SettingsManager.AlbumArtCacheFolder))
			{
				try
				{
					Directory.CreateDirectory(SettingsManager.AlbumArtCacheFolder);
				}
				catch (Exception ex)
				{
					s_Logger.HandleCatch(ex, "Unable to create album art cache folder");
				}
			}
		}

		/// <summary>
		/// The previous Song is disposed before it is replaced; Song.Dispose() calls Dispose(true),
		/// so each track change also forces a garbage collection.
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
		/// Connecting is set at once; the final Connected or Disconnected_OtherReason state is set
		/// later through a sync action.
		/// </summary>
		public override void ConnectToService()
		{
			PlayerConnectionState = ePlayerConnectionState.Connecting;

			m_Actions.RegisterAsyncAction(() =>
			{
				
				Song newSong = null;
				int trackLength = 0;
				try
				{
					m_iTunes = new iTunesAppClass();
					IITTrack currTrack = null;
					// Reading CurrentTrack has its own catch, so when it throws, the connection
					// still succeeds and the current song stays null.
					try
					{
						currTrack = m_iTunes.CurrentTrack;
					}
					catch
					{
					}
					
					if (currTrack != null)
					{
						newSong = new Song();
						newSong.Artist = currTrack.Artist;
						newSong.Album = currTrack.Album;
						newSong.Title = currTrack.Name;
						trackLength = currTrack.Duration;
					}
				}
				catch (Exception ex)
				{
					s_Logger.HandleCatch(ex, "Failed in ITunesCom communication");
					// After a COM failure the action waits two seconds before it reports
					// Disconnected_OtherReason.
					System.Threading.Thread.Sleep(2000);
					m_Actions.RegisterSyncAction(() => { PlayerConnectionState = ePlayerConnectionState.Disconnected_OtherReason; });
				}

				// Event subscription and the first state snapshot run only when the COM object
				// exists. Any player state other than Playing is mapped to Paused.
				if (m_iTunes != null)
				{
					m_Actions.RegisterSyncAction(() =>
					{
						m_iTunes.OnPlayerPlayEvent += new _IiTunesEvents_OnPlayerPlayEventEventHandler(m_iTunes_OnPlayerPlayEvent);
						m_iTunes.OnPlayerStopEvent += new _IiTunesEvents_OnPlayerStopEventEventHandler(m_iTunes_OnPlayerStopEvent);
						m_iTunes.OnSoundVolumeChangedEvent += new _IiTunesEvents_OnSoundVolumeChangedEventEventHandler(m_iTunes_OnSoundVolumeChangedEvent);
						m_iTunes.OnPlayerPlayingTrackChangedEvent += new _IiTunesEvents_OnPlayerPlayingTrackChangedEventEventHandler(m_iTunes_OnPlayerPlayingTrackChangedEvent);

						PlayerConnectionState = ePlayerConnectionState.Connected;
						CurrentlyPlayingSong = newSong;
						CurrentTrackLength = trackLength;
						this.SoundVolume = m_iTunes.SoundVolume;
						
						PlayerState = m_iTunes.PlayerState == ITPlayerState.ITPlayerStatePlaying ? ePlayerState.Playing : ePlayerState.Paused;
					});
				}
			}, true);
		}

		/// <summary>
		/// Removes the same four handlers that ConnectToService added and then drops the COM
		/// object. CurrentlyPlayingSong and the other cached values keep their last values.
		/// </summary>
		public override void DisconnectFromService()
		{
			if (m_iTunes != null)
			{
				m_iTunes.OnPlayerPlayEvent -= m_iTunes_OnPlayerPlayEvent;
				m_iTunes.OnPlayerStopEvent -= m_iTunes_OnPlayerStopEvent;
				m_iTunes.OnSoundVolumeChangedEvent -= m_iTunes_OnSoundVolumeChangedEvent;
				m_iTunes.OnPlayerPlayingTrackChangedEvent -= m_iTunes_OnPlayerPlayingTrackChangedEvent;
				m_iTunes = null;
			}
			PlayerConnectionState = ePlayerConnectionState.Disconnected;
		}

		/// <summary>
		/// The volume is only assigned when it differs from the cached value. An event that echoes
		/// a volume set by SetSoundVolume therefore reassigns nothing: SetSoundVolume(40) sets 40,
		/// and the returning event with 40 is ignored.
		/// </summary>
		void m_iTunes_OnSoundVolumeChangedEvent(int i_NewVolume)
		{
			m_Actions.RegisterSyncAction(() =>
			{
				//////////////////////////////////////////////////////////////////////////
				// Note: This is NOT good - it is sunken cost!
				//////////////////////////////////////////////////////////////////////////
				if (SoundVolume != i_NewVolume)
				{
					SoundVolume = i_NewVolume;
				}
			});
		}

		/// <summary>
		/// Updates the cached SoundVolume first and writes to iTunes only when the iTunes value
		/// differs.
		/// </summary>
		public override void SetSoundVolume(int i_NewVolume)
		{
			try
			{
				//////////////////////////////////////////////////////////////////////////
				// Note: This is NOT good - it is sunken cost!
				//////////////////////////////////////////////////////////////////////////
				if (SoundVolume != i_NewVolume)
				{
					SoundVolume = i_NewVolume;

					if (m_iTunes != null && m_iTunes.SoundVolume != i_NewVolume)
					{
						m_iTunes.SoundVolume = i_NewVolume;
					}
				}
			}
			catch (Exception ex)
			{
				s_Logger.HandleCatch(ex, "Failed in ITunesCom communication");
				PlayerConnectionState = ePlayerConnectionState.Disconnected_OtherReason;
			}
		}

		public override void Mute(bool i_IsMuted)
		{
			try
			{
				if (m_iTunes != null)
				{
					m_iTunes.Mute = i_IsMuted;
				}
			}
			catch (Exception ex)
			{
				s_Logger.HandleCatch(ex, "Failed in ITunesCom communication");
				PlayerConnectionState = ePlayerConnectionState.Disconnected_OtherReason;
			}
		}

		/// <summary>
		/// Returns iTunes' PlayerPosition while a current track exists and 0 otherwise. On a COM
		/// exception it also clears CurrentlyPlayingSong, without disposing it.
		/// </summary>
		public override int CurrentPosition
		{
			get 
			{
				try
				{
					if (m_iTunes != null && m_iTunes.CurrentTrack != null)
					{
						return m_iTunes.PlayerPosition;

					}
				}
				catch (Exception ex)
				{
					s_Logger.HandleCatch(ex, "Failed in ITunesCom communication");
					CurrentlyPlayingSong = null;
					return 0;
				}
				return 0; 
			}
		}

		/// <summary>
		/// Follows the same steps as the play handler but starts no artwork fetch.
		/// </summary>
		void m_iTunes_OnPlayerPlayingTrackChangedEvent(object i_Track)
		{
			string artist = ((IITTrack)i_Track).Artist;
			string name = ((IITTrack)i_Track).Name;
			IITTrack track = (IITTrack)i_Track;
			string album = track.Album;
			int duration = track.Duration;
			
			m_Actions.RegisterSyncAction(() => 
			{
				Song newSong = new Song();
				newSong.Artist = artist;
				newSong.Album = album;
				newSong.Title = name;
				CurrentTrackLength = duration;

				setCurrentSong(newSong);
				this.PlayerState = ePlayerState.Playing;
				});
		}

		public override void Play()
		{
			try
			{
				if (m_iTunes != null)
				{
					// new session in iTunes
					if (CurrentlyPlayingSong == null)
					{
						m_iTunes.NextTrack();
					}
					// resume
					m_iTunes.Play();
				}
			}
			catch (Exception ex)
			{
				s_Logger.HandleCatch(ex, "Failed in ITunesCom communication");
				PlayerConnectionState = ePlayerConnectionState.Disconnected_OtherReason;
			}
		}

		public override void Pause()
		{
			try
			{
				if (m_iTunes != null)
				{
					m_iTunes.Pause();
				}
			}
			catch (Exception ex)
			{
				s_Logger.HandleCatch(ex, "Failed in ITunesCom communication");
				PlayerConnectionState = ePlayerConnectionState.Disconnected_OtherReason;
			}
		}

		/// <summary>
		/// Advances only when the current track's PlayOrderIndex is below the playlist's track
		/// count. For example, index 10 in a 10-track playlist does nothing.
		/// </summary>
		public override void NextSong()
		{
			try
			{
				if (m_iTunes != null && m_iTunes.CurrentTrack != null)
				{
					if (m_iTunes.CurrentTrack.PlayOrderIndex < m_iTunes.CurrentPlaylist.Tracks.Count)
					{
						m_iTunes.NextTrack();
					}
				}
			}
			catch (Exception ex)
			{
				s_Logger.HandleCatch(ex, "Failed in ITunesCom communication");
				PlayerConnectionState = ePlayerConnectionState.Disconnected_OtherReason;
			}
		}

		public override void PreviousSong()
		{
			try
			{
				if (m_iTunes != null && m_iTunes.CurrentTrack != null)
				{
					// A PlayOrderIndex of 1 or lower rewinds the current track instead of moving
					// back.
					if (m_iTunes.CurrentTrack.PlayOrderIndex > 1)
					{
						m_iTunes.PreviousTrack();
					}
					else
					{
						m_iTunes.Rewind();
					}
				}
			}
			catch (Exception ex)
			{
				s_Logger.HandleCatch(ex, "Failed in ITunesCom communication");
				PlayerConnectionState = ePlayerConnectionState.Disconnected_OtherReason;
			}

		}

		/// <summary>
		/// Plain storage, filled by ConnectToService and by the play and track-changed handlers
		/// from iTunes' track Duration.
		/// </summary>
		public override int CurrentTrackLength
		{
			get;
			set;
		}


		/// <summary>
		/// Has no effect for this service.
		/// </summary>
		public override void OpenMediaFolder(string i_Path)
		{
		}

	}
}
