/*
 * Plays audio files from a local folder through a WPF MediaElement. Init creates the element once,
 * applies the saved volume and marks the service Connected. Unless the service was connected in
 * AudioODK mode, Init then loads the saved music folder paused. openMediaFolder replaces the
 * Playlist with one Song per audio file in the folder and saves that folder as the music-folder
 * setting. It then picks the starting track and hands it to LoadSong. NextSong and PreviousSong
 * wrap around the playlist and keep the current play state, and a track's MediaEnded event calls
 * NextSong.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.IO;
using IxneVia.Client.BL.Utils;
using System.Windows;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.BL.Interfaces.Synchronization;

namespace IxneVia.Client.BL.MusicPlayerControllerAdapters
{
    public class IxneviaMusicPlayerService :
		MusicPlayerControllerServiceBase<IxneviaMusicPlayerService>
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        private MediaElement m_MediaElement;
        /// <summary>
        /// Set only by ConnectToServiceAudioODK and not cleared by DisconnectFromService. While it
        /// is set, Init skips loading the folder and NextSong and PreviousSong do nothing.
        /// </summary>
        private bool m_IsAudioODK = false;
        /// <summary>
        /// Keeps the last known length so the getter has a value to return while the MediaElement's
        /// duration is still unknown.
        /// </summary>
        private int m_CurrentTrackLength = 0;

        public IList<Song> Playlist { get; set; }
        
		/// <summary>
		/// Index into Playlist of the song currently loaded.
		/// </summary>
		public int PlaylistLocation { get; set; }

        public IxneviaMusicPlayerService(ISynchronizationContext i_SyncContext) : 
			base(i_SyncContext)
        {
        }

        public override void OpenMediaFolder(string i_Path)
        {
            //////////////////////////////////////////////////////////////////////////
            // Here we can assume it is a user command, so we select the newly selevted
            // song in play mode. That why we set this parameter as true, only in 
            // the opening in user case
            //////////////////////////////////////////////////////////////////////////
            openMediaFolder(i_Path, true);
        }

		/// <summary>
		/// For open user request, we ask to start playing the album - the actual file load
		/// actually trigger the PlayAfterLoading mode, so we notify it via the appropriate
		/// actions (in loadcurrent song)
		/// </summary>
		/// <param name="i_Path"></param>
        private void openMediaFolder(string i_Path, bool i_PlayAfterLoad)
        {
            // Requires Init to have created m_MediaElement, because it is used without a null
            // check. The element is detached from its source before the old songs are disposed.
            CurrentlyPlayingSong = null;

            m_MediaElement.Source = null;
            m_MediaElement.Clock = null;

            if (Playlist == null)
            {
                Playlist = new List<Song>();
            }
            else
            {
                foreach (Song song in Playlist)
                {
                    // Songs are disposed with false so that each one skips its own GC.Collect; a
                    // single collection follows once the list is cleared.
                    song.Dispose(false);
                }
                Playlist.Clear();
            }

            GC.Collect();
            string dirPath = i_Path;
            string songIDtoSelect = String.Empty;
            // This case will occur for content cards and Quick access cards for audio
            if (File.Exists(dirPath))
            {
                // A path to a file is split into its folder and its file name; "C:\Music\A\03.mp3"
                // gives folder "C:\Music\A" and selected name "03.mp3".
                dirPath = Path.GetDirectoryName(dirPath);
                songIDtoSelect = Path.GetFileName(i_Path);
            }

            // The folder, not the file, is stored as the music folder, so the next Init reopens
            // the whole folder.
            Framework.Settings.SettingsBL.StaticGeneral.Folders_MusicFolder.Value = dirPath;
            Framework.Settings.SettingsBL.StaticGeneral.SaveAsync();

            IList<string> files = FileUtil.FetchFilesByExtensions(dirPath, "mp3,wma,aac,aiff,wav");
            foreach (string file in files)
            {
                Playlist.Add(new Song(file));
            }

            // An empty folder leaves the playlist empty and loads nothing, with
            // CurrentlyPlayingSong null.
            PlaylistLocation = 0;
            if (Playlist.Count > 0 && Playlist[PlaylistLocation] != null)
            {
                // In case an already opened album has been selected again to play via content/quick card
                if (!String.IsNullOrEmpty(songIDtoSelect))
                {
                    for (int i = 0; i < Playlist.Count(); i++)
                    {
                        // The match uses case-sensitive ordinal equality and the loop does not
                        // stop, so if several names match, the last one wins; with no match,
                        // playback starts at index 0.
                        if (Path.GetFileName(Playlist[i].FilePath).Equals(songIDtoSelect))
                        {
                            PlaylistLocation = i;
                        }
                    }
                }
                LoadSong(Playlist[PlaylistLocation], i_PlayAfterLoad);
            }
        }


        public override int CurrentPosition
        {
            get 
            {
                // Returns whole seconds, truncated, and 0 until the media's duration is known.
                if (m_MediaElement != null && m_MediaElement.NaturalDuration.HasTimeSpan)
                {
                    return (int)m_MediaElement.Position.TotalSeconds;
                }
                else
                {
                    return 0;
                }
            }
        }

        public override int CurrentTrackLength
        {
            get
            {
                // Reads the duration from the MediaElement when it is known and caches it; for
                // example, 245.7 seconds becomes 245. A value set through the setter is returned
                // until the next successful read replaces it.
                if(m_MediaElement != null)
                {
                    System.Windows.Duration naturalDuration = m_MediaElement.NaturalDuration;
                    if (naturalDuration.HasTimeSpan)
                    {
                        m_CurrentTrackLength = (int) m_MediaElement.NaturalDuration.TimeSpan.TotalSeconds; 
                    }
                    
                }
                return m_CurrentTrackLength;
            }
            set
            {
                m_CurrentTrackLength = value;
            } 
        }

        /// <summary>
        /// Lets NextSong and PreviousSong keep the current state: the next track starts playing
        /// only if the player was already playing.
        /// </summary>
        private bool IsPlaying { get { return PlayerState == ePlayerState.Playing; } }


        /// <summary>
        /// The Source and Clock are cleared before the new Uri is set. Because LoadedBehavior is
        /// Manual, playback only starts through the explicit Play call. When the song loads paused,
        /// PlayerState is left unchanged.
        /// </summary>
        public void LoadSong(Song i_Song, bool i_PlayAfterLoading)
        {
            CurrentlyPlayingSong = i_Song;
            m_MediaElement.Source = null;
            m_MediaElement.Clock = null;

            m_MediaElement.Source = i_Song.FileUri;
            
            if (i_PlayAfterLoading)
            {
                PlayerState = ePlayerState.Playing;
                m_MediaElement.Play();
            }
            else
            {
                m_MediaElement.Pause();
            }
        }


        public override void ConnectToService()
        {
            Init();
        }

        public void ConnectToServiceAudioODK()
        {
            // The flag is set before Init so that Init skips loading the default music folder.
            m_IsAudioODK = true;
            Init();
        }

        private void Init()
        {
            // Runs only while no element exists, so repeated connects do nothing until
            // DisconnectFromService drops the element.
            if (m_MediaElement == null)
            {
                m_MediaElement = new MediaElement();
                m_MediaElement.LoadedBehavior = MediaState.Manual;
                m_MediaElement.UnloadedBehavior = MediaState.Manual;
                m_MediaElement.MediaEnded += new RoutedEventHandler(m_MediaElement_MediaEnded);
                m_MediaElement.Volume = Framework.Settings.SettingsBL.StaticGeneral.MusicPlayer_Volume.Value;
                // The setting is stored on the MediaElement's 0–1 scale and SoundVolume uses
                // 0–100, so 0.35 becomes 35, with the fraction truncated.
                this.SoundVolume = (int)(Framework.Settings.SettingsBL.StaticGeneral.MusicPlayer_Volume.Value * 100);
                PlayerConnectionState = ePlayerConnectionState.Connected;

                // default media folder for mediaElement
                if (!m_IsAudioODK)
                {
                    this.openMediaFolder(Framework.Settings.SettingsBL.StaticGeneral.Folders_MusicFolder, false);
                }

            }
            
        }

        void m_MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            // PlayerState is still Playing when a track ends, so NextSong loads the next track and
            // plays it; in AudioODK mode nothing happens.
            NextSong();
        }

        public override void SetSoundVolume(int i_NewVolume)
        {
            if (m_MediaElement != null)
            {
                // Converts from 0–100 to the element's 0–1 scale, so 40 becomes 0.4. The value
                // saved to settings is read back from the element.
                m_MediaElement.Volume = i_NewVolume/100.0;

                Framework.Settings.SettingsBL.StaticGeneral.MusicPlayer_Volume.Value = m_MediaElement.Volume;
                Framework.Settings.SettingsBL.StaticGeneral.SaveAsync();
            }
        }


        public override void Mute(bool i_IsMuted)
        {
            if (m_MediaElement != null)
            {
                m_MediaElement.IsMuted = i_IsMuted;
            }
        }


		public override void DisconnectFromService()
		{
			// The Playlist is kept, but the element is dropped, so the next connect creates a new
			// element and reloads the saved folder.
			PlayerState = ePlayerState.Paused;
			if (m_MediaElement != null)
			{
				m_MediaElement.Stop();
				m_MediaElement.Source = null;
				m_MediaElement = null;
			}
		}

        public override void Play()
        {
            if (m_MediaElement != null)
            {
                m_MediaElement.Play();
                PlayerState = ePlayerState.Playing;
            }
        }

        public override void Pause()
        {
            if (m_MediaElement != null)
            {
                m_MediaElement.Pause();
                PlayerState = ePlayerState.Paused;
            }
        }

        public override void NextSong()
        {
            if (!m_IsAudioODK && m_MediaElement != null && Playlist != null && Playlist.Count > 0)
            {
                // Wraps to the start of the playlist; with 5 songs, index 4 goes to 0.
                PlaylistLocation = (PlaylistLocation + 1) % Playlist.Count;
                LoadSong(Playlist[PlaylistLocation], IsPlaying);
            }
        }

        public override void PreviousSong()
        {
            if (!m_IsAudioODK && m_MediaElement != null && Playlist != null && Playlist.Count > 0)
            {
                // Count is added so the result never goes negative; with 5 songs, index 0 goes to
                // (5 + 0 - 1) % 5 = 4.
                PlaylistLocation = (Playlist.Count + PlaylistLocation - 1) % Playlist.Count;
                LoadSong(Playlist[PlaylistLocation], IsPlaying);
            }
        }
    }
}
