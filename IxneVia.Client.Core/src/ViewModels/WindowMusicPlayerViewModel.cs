/*
 * Drives the music player window: it picks one of several music player controller services,
 * subscribes to its events, and mirrors the service's song, play state, volume, mute and
 * connection state into bindable dependency properties. User commands and property changes are
 * pushed back to the service. Selecting a player, either from saved settings in the constructor or
 * later from the UI, runs changeControlledMusicPlayer, which unsubscribes from the old service,
 * subscribes to the new one and syncs the current song. A 500 ms dispatcher timer refreshes the
 * remaining-time text while music plays. Album covers come from the song itself, local files, an
 * on-disk PNG cache, and finally a background web lookup whose result is marshalled back to the
 * dispatcher, cached, and applied to every song waiting on the same album key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Drawing;
using System.Xml;
using IxneVia.Client.BL;
using IxneVia.Client.BL.MusicPlayerControllerAdapters;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.Core.Commands;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.Windows;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils.Logging;


namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// Window view model whose dependency properties are bound by the music player window; it holds
    /// one controller service at a time in MusicPlayerControllerService.
    /// </summary>
    public class WindowMusicPlayerViewModel : BaseWindowViewModel
    {
        /// <summary>
        /// Format template for the album-info web request: {0} receives the URI-escaped artist and
        /// {1} the URI-escaped album in getAndCacheAlbumArtFromLastFm.
        /// </summary>
        private const string k_LastFMUrl = @"http://ws.audioscrobbler.com/2.0/?method=album.getinfo&api_key=YOUR_LASTFM_API_KEY&artist={0}&album={1}&autocorrect=1";
        /// <summary>
        /// Used as the owner type in the dependency property registrations below, so it must stay
        /// declared above them; static fields initialize in textual order and would otherwise still
        /// be null when those registrations run.
        /// </summary>
        private static Type s_thisType = typeof(WindowMusicPlayerViewModel);
        private static ILogger s_Logger = LogHelper.GetLogger();
        /// <summary>
        /// Ticks on the dispatcher thread every 500 ms to recompute CurrentSongTimeLeft; it is
        /// started and stopped together with play and pause.
        /// </summary>
        private DispatcherTimer m_mediaElementPositionTimer;
        /// <summary>
        /// Fallback cover loaded once in the constructor and shown whenever no song or no better
        /// cover is available.
        /// </summary>
        private ImageSource m_DefaultAlbumCover;
        /// <summary>
        /// Type of the last service this view model connected to; changeControlledMusicPlayer
        /// compares it with the new selection to decide whether the old service must be
        /// unsubscribed first.
        /// </summary>
        private eMusicPlayerServiceType m_PreviouslyHeldMusicControllerType;
        /// <summary>
        /// Created lazily; maps an album art key to the songs waiting for the same web-fetched
        /// cover, so one background request serves every queued song of that album.
        /// </summary>
        private IDictionary<string, List<Song>> m_CoverfetchingWebRequestsQueue;

        public static readonly DependencyProperty ShowGuidanceLayerProperty =
            DependencyProperty.Register("ShowGuidanceLayer", typeof(bool), typeof(WindowMusicPlayerViewModel),
            new UIPropertyMetadata(true));

        public bool ShowGuidanceLayer
        {
            get { return (bool)GetValue(ShowGuidanceLayerProperty); }
            set { SetValue(ShowGuidanceLayerProperty, value); }
        }


        //SelectedPlayerViewModel
        public static readonly DependencyProperty SelectedPlayerViewModelProperty =
            DependencyProperty.Register("SelectedPlayerViewModel", typeof (MusicPlayerControllerViewModel),
            s_thisType, new PropertyMetadata(selectedPlayerViewModelChanged));

        public MusicPlayerControllerViewModel SelectedPlayerViewModel
        {
            get { return (MusicPlayerControllerViewModel)GetValue(SelectedPlayerViewModelProperty); }
            set { SetValue(SelectedPlayerViewModelProperty, value); }
        }
        
        /// <summary>
        /// Runs whenever a new player is selected, including the first selection made in the
        /// constructor through initMusicPlayerControllersViewModels.
        /// </summary>
        private static void selectedPlayerViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowMusicPlayerViewModel viewModel = d as WindowMusicPlayerViewModel;
            
            // A null OldValue means this is the initial selection, so the guidance layer stays
            // visible until the user switches players at least once.
            if (e.OldValue != null &&
                viewModel.ShowGuidanceLayer)
            {
                viewModel.ShowGuidanceLayer = false;
            }

            // Persists the choice as the enum name, which is the same form
            // initMusicPlayerControllersViewModels appends to the resource key when restoring it
            // on the next start.
            SettingsBL.StaticGeneral.LastMusicPlayer.SetValue(viewModel.SelectedPlayerViewModel.Type.ToString());
            SettingsBL.StaticGeneral.SaveAsync();
            // The settings save is started first; the service switch then proceeds without waiting
            // for it.
            viewModel.changeControlledMusicPlayer(viewModel.SelectedPlayerViewModel.Type);
        }

        /// <summary>
        /// Switches the controlled service: it unsubscribes from the old one, looks up the new one,
        /// subscribes and pulls its current song.
        /// </summary>
        private void changeControlledMusicPlayer(eMusicPlayerServiceType i_SelectedMusicPlayerServiceType)
        {
            // The old service is unsubscribed only when the type actually changes; reselecting the
            // same type skips the disconnect.
            if (MusicPlayerControllerService != null && SelectedPlayerViewModel != null && m_PreviouslyHeldMusicControllerType != i_SelectedMusicPlayerServiceType)
            {
                disconnectFromMusicPlayerControllerService();
            }

            // Recorded before the lookup, so the next switch compares against this type even when
            // the lookup below returns null.
            m_PreviouslyHeldMusicControllerType = i_SelectedMusicPlayerServiceType;
            MusicPlayerControllerService = LoginSession.Instance.MusicPlayersManager.GetMusicPlayerServiceByType(i_SelectedMusicPlayerServiceType);
            
            // A null service leaves the view model unsubscribed and shows no song until Try Again
            // or another selection succeeds.
            if (MusicPlayerControllerService != null)
            {
                connectToMusicPlayerControllerService();
                syncCurrentlyPlayingSong();
            }
        }
            

        //CurrentSongTimeLeft
        public static readonly DependencyProperty CurrentSongTimeLeftProperty =
            DependencyProperty.Register("CurrentSongTimeLeft", typeof(string), s_thisType);

        public string CurrentSongTimeLeft
        {
            get { return (string)GetValue(CurrentSongTimeLeftProperty); }
            set { SetValue(CurrentSongTimeLeftProperty, value); }
        }

        //ShouldAnimateTicker
        public static readonly DependencyProperty ShouldAnimateTickerProperty =
            DependencyProperty.Register("ShouldAnimateTicker", typeof(bool), s_thisType);

        public bool ShouldAnimateTicker
        {
            get { return (bool)GetValue(ShouldAnimateTickerProperty); }
            set { SetValue(ShouldAnimateTickerProperty, value); }
        }

        //IsMusicPlaying
        public static readonly DependencyProperty IsMusicPlayingProperty =
            DependencyProperty.Register("IsMusicPlaying", typeof(bool), s_thisType,
            new PropertyMetadata(false, isMusicPlayingChanged));

        public bool IsMusicPlaying
        {
            get { return (bool)GetValue(IsMusicPlayingProperty); }
            set 
            {
                SetValue(IsMusicPlayingProperty, value); 
            }
        }

        /// <summary>
        /// Translates the bound play/pause toggle into Play or Pause on the service and starts or
        /// stops the remaining-time timer. The same path runs when syncIsPlayingState sets the
        /// property from a service event, but only when the value actually changes.
        /// </summary>
        private static void isMusicPlayingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowMusicPlayerViewModel viewModel = d as WindowMusicPlayerViewModel;

            // Playing is only honoured when a song is loaded; without one the toggle is bounced
            // back to false.
            if ((bool)e.NewValue)
            {
                if (viewModel.CurrentlyPlaying != null)
                {
                    if (viewModel.MusicPlayerControllerService != null)
                    {
                        viewModel.MusicPlayerControllerService.Play();
                        viewModel.m_mediaElementPositionTimer.Start();
                    }
                }
                else
                {
                    // The reset is queued on the dispatcher instead of being set inside this
                    // callback, so it takes effect after the current property change has finished
                    // and the toggle visibly returns to off.
                    viewModel.Dispatcher.BeginInvoke(new Action(() => { viewModel.IsMusicPlaying = false; }));
                }
            }
            else
            {
                // Pause
                if (viewModel.MusicPlayerControllerService != null)
                {
                    viewModel.MusicPlayerControllerService.Pause();
                    viewModel.m_mediaElementPositionTimer.Stop();
                }
            }
        }

        //CurrentlyPlaying
        public static readonly DependencyProperty CurrentlyPlayingProperty =
            DependencyProperty.Register("CurrentlyPlaying", typeof(Song),
            s_thisType);

        public Song CurrentlyPlaying
        {
            get { return (Song)GetValue(CurrentlyPlayingProperty); }
            set { SetValue(CurrentlyPlayingProperty, value); }
        }
        

        /// <summary>
        /// Plain CLR property, so replacing the collection instance raises no change notification;
        /// bindings observe only the collection's own change events.
        /// </summary>
        public ObservableCollection<Song> Playlist
        {
            get; set;
        }

        //Playlist location
        public static readonly DependencyProperty PlaylistLocationProperty =
            DependencyProperty.Register("PlaylistLocation", typeof(int),
            s_thisType);

        public int PlaylistLocation
        {
            get { return (int)GetValue(PlaylistLocationProperty); }
            set { SetValue(PlaylistLocationProperty, value); }
        }

        /// <summary>
        /// Plain property that syncCurrentlyPlayingSong prefers over the default cover while a web
        /// fetch is pending or when nothing is found.
        /// </summary>
        public ImageSource FolderAlbumCover
        {
            get;
            set;
        }

        //AlbumCover
        public static readonly DependencyProperty AlbumCoverProperty =
            DependencyProperty.Register("AlbumCover",
            typeof(ImageSource), s_thisType);

        public ImageSource AlbumCover
        {
            get { return (ImageSource)GetValue(AlbumCoverProperty); }
            set { SetValue(AlbumCoverProperty, value); }
        }
        
        //Player Volume Slider
        public static readonly DependencyProperty PlayerVolumeProperty =
            DependencyProperty.Register("PlayerVolume", typeof(double),
            s_thisType, new PropertyMetadata(new PropertyChangedCallback(PlayerVolumeChanged)));

        public double PlayerVolume
        {
            get { return (double)GetValue(PlayerVolumeProperty); }
            set { 
                SetValue(PlayerVolumeProperty, value);               
            }
        }

        /// <summary>
        /// The slider works in the 0.0–1.0 range while the service takes a 0–100 integer; for
        /// example 0.35 becomes (int)(35.0) = 35. The cast truncates, so 0.999 becomes 99.
        /// </summary>
        private static void PlayerVolumeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowMusicPlayerViewModel viewModel = d as WindowMusicPlayerViewModel;
            if (viewModel.MusicPlayerControllerService != null)
            {
                viewModel.MusicPlayerControllerService.SetSoundVolume((int)((double)e.NewValue * 100));
            }
        }

        //IsMuted
        public static readonly DependencyProperty IsMutedProperty = DependencyProperty.Register("IsMuted", typeof(bool),
            s_thisType, new PropertyMetadata(false, IsMutedChanged));

        public bool IsMuted
        {
            get { return (bool)GetValue(IsMutedProperty); }
            set 
            {
                SetValue(IsMutedProperty, value);
            }
        }

        /// <summary>
        /// Forwards the mute toggle to the service; with no service connected the value only
        /// changes in the UI.
        /// </summary>
        private static void IsMutedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowMusicPlayerViewModel viewModel = d as WindowMusicPlayerViewModel;
            if (viewModel.MusicPlayerControllerService != null)
            {
                viewModel.MusicPlayerControllerService.Mute((bool)e.NewValue);
            }
        }

        /// <summary>
        /// Reset to true on disconnect and read from the service on connect, so the UI can hide
        /// mute for players that do not support it.
        /// </summary>
        public static readonly DependencyProperty MuteFeatureAvailableProperty = DependencyProperty.Register("MuteFeatureAvailable", typeof(bool), s_thisType);

        public bool MuteFeatureAvailable
        {
            get { return (bool)GetValue(MuteFeatureAvailableProperty); }
            set {
                SetValue(MuteFeatureAvailableProperty, value);
            }
        }

        //PlayerConnectionState
        public static readonly DependencyProperty PlayerConnectionStateProperty =
            DependencyProperty.Register("PlayerConnectionState", typeof(ePlayerConnectionState),
            s_thisType);

        /// <summary>
        /// Filled by initMusicPlayerControllersViewModels in a fixed order, WMP first, which is why
        /// index 0 serves as the fallback selection.
        /// </summary>
        public IList<MusicPlayerControllerViewModel> MusicPlayersViewModels { get; set; }

        public ePlayerConnectionState PlayerConnectionState
        {
            get { return (ePlayerConnectionState)GetValue(PlayerConnectionStateProperty); }
            set { SetValue(PlayerConnectionStateProperty, value); }
        }

        /// <summary>
        /// Plain property, not a dependency property: it raises no change notification and is set
        /// only by changeControlledMusicPlayer and the Try Again command.
        /// </summary>
        public IMusicPlayerControllerService MusicPlayerControllerService { get; set; }

        //CommandTryAgainButtonClicked
        public static readonly DependencyProperty CommandTryAgainButtonClickedProperty =
            DependencyProperty.Register("CommandTryAgainButtonClicked",
            typeof(ICommand), s_thisType);

        public ICommand CommandTryAgainButtonClicked
        {
            get { return (ICommand)GetValue(CommandTryAgainButtonClickedProperty); }
            set { SetValue(CommandTryAgainButtonClickedProperty, value); }
        }
  
        /// <summary>
        /// Reconnects to the currently selected type without unsubscribing first. Reaching this
        /// state normally follows MusicPlayerControllerService_PlayerConnectionStateChanged, which
        /// has already unsubscribed on a connection error.
        /// </summary>
        private void commandTryAgainButtonClickedExecuted()
        {
            // SelectedPlayerViewModel must be non-null here; the constructor always assigns one
            // before the command can run.
            MusicPlayerControllerService = LoginSession.Instance.MusicPlayersManager.GetMusicPlayerServiceByType(SelectedPlayerViewModel.Type);

            if (MusicPlayerControllerService != null)
            {
                connectToMusicPlayerControllerService();
                syncCurrentlyPlayingSong();
            }
        }

        //CommandCloseButtonClicked
        public static readonly DependencyProperty CommandCloseButtonClickedProperty =
            DependencyProperty.Register("CommandCloseButtonClicked",
            typeof(ICommand), s_thisType);

        public ICommand CommandCloseButtonClicked
        {
            get { return (ICommand)GetValue(CommandCloseButtonClickedProperty); }
            set { SetValue(CommandCloseButtonClickedProperty, value); }
        }
  
        /// <summary>
        /// Only the WMP player is paused when the window's close button is used; other players keep
        /// playing.
        /// </summary>
        private void commandCloseButtonClickedExecuted()
        {
            if (SelectedPlayerViewModel != null && SelectedPlayerViewModel.Type == eMusicPlayerServiceType.WMP)
            {
                IsMusicPlaying = false;
            }
        }

        //CommandBrowseButtonClicked
        public static readonly DependencyProperty CommandBrowseButtonClickedProperty =
            DependencyProperty.Register("CommandBrowseButtonClicked",
            typeof(ICommand), s_thisType);

        public ICommand CommandBrowseButtonClicked
        {
            get { return (ICommand)GetValue(CommandBrowseButtonClickedProperty); }
            set { SetValue(CommandBrowseButtonClickedProperty, value); }
        }

        /// <summary>
        /// Opens the folder picker only when a service is connected; the chosen folder is loaded
        /// only when the selected player is WMP.
        /// </summary>
        private void commandBrowseButtonClickedExecuted()
        {
            if (MusicPlayerControllerService != null)
            {
                WindowFolderPicker musicPlayer_BrowseWindow = WindowsManager.Instance.OpenWindow<WindowFolderPicker>();

                WindowFolderPickerViewModel windowFolderPickerViewModel = musicPlayer_BrowseWindow.DataContext as WindowFolderPickerViewModel;

                // The OK callback reads SelectedPlayerViewModel when it fires, so a player switch
                // made while the picker is open changes whether the folder is loaded.
                windowFolderPickerViewModel.ButtonOKCallback =
                    delegate(string i_Path)
                    {
                        if (SelectedPlayerViewModel.Type == eMusicPlayerServiceType.WMP)
                        {
                            MusicPlayerControllerService.OpenMediaFolder(i_Path);
                        }
                    };

                // Starts the picker in the saved music folder and passes a comma-separated list of
                // audio file patterns.
                musicPlayer_BrowseWindow.Initialize(SettingsBL.StaticGeneral.Folders_MusicFolder, "*.mp3,*.wma,*.aac,*.aiff,*.wav", false, false);
            }
        }

        //CommandPreviousSongButtonClicked
        public static readonly DependencyProperty CommandPreviousSongButtonClickedProperty =
            DependencyProperty.Register("CommandPreviousSongButtonClicked",
            typeof(ICommand), s_thisType);

        public ICommand CommandPreviousSongButtonClicked
        {
            get { return (ICommand)GetValue(CommandPreviousSongButtonClickedProperty); }
            set { SetValue(CommandPreviousSongButtonClickedProperty, value); }
        }
  
        /// <summary>
        /// Previous and next simply forward to the service and do nothing when none is connected.
        /// </summary>
        private void commandPreviousSongButtonClickedExecuted()
        {
            if (MusicPlayerControllerService != null)
            {
                MusicPlayerControllerService.PreviousSong();
            }
        }

        //CommandNextSongButtonClicked
        public static readonly DependencyProperty CommandNextSongButtonClickedProperty =
            DependencyProperty.Register("CommandNextSongButtonClicked",
            typeof(ICommand), s_thisType);

        public ICommand CommandNextSongButtonClicked
        {
            get { return (ICommand)GetValue(CommandNextSongButtonClickedProperty); }
            set { SetValue(CommandNextSongButtonClickedProperty, value); }
        }

        private void commandNextSongButtonClickedExecuted()
        {
            if (MusicPlayerControllerService != null)
            {
                MusicPlayerControllerService.NextSong();
            }
        }

        /// <summary>
        /// All runtime setup is skipped in the designer so the window can be previewed without
        /// settings, resources or a login session.
        /// </summary>
        public WindowMusicPlayerViewModel()
            : base("WindowMusicPlayer")
        {           
            if (!UIHelper.IsInDesignTime)
            {
                CommandBrowseButtonClicked = new RelayCommand((obj) => commandBrowseButtonClickedExecuted());
                CommandPreviousSongButtonClicked = new RelayCommand((obj) => commandPreviousSongButtonClickedExecuted());
                CommandNextSongButtonClicked = new RelayCommand((obj) => commandNextSongButtonClickedExecuted());
                CommandCloseButtonClicked = new RelayCommand((obj) => commandCloseButtonClickedExecuted());
                CommandTryAgainButtonClicked = new RelayCommand((obj) => commandTryAgainButtonClickedExecuted());

                // The guidance layer starts visible until the matching guidance setting records
                // that its hint has been handled.
                ShowGuidanceLayer = !SettingsBL.StaticGuidanceLayer.GuidanceLayerHint_MusicPlayerInitialShow_Handled.Value;

                // The default cover must exist before any service is connected, because
                // syncCurrentlyPlayingSong may assign it during the selection below.
                m_DefaultAlbumCover = ConvertFromBitmap(Properties.Resources.DefaultAlbumCover);
                AlbumCover = m_DefaultAlbumCover;
                // The timer is created before the player selection, because selecting a player
                // connects and syncs, and that path starts and stops m_mediaElementPositionTimer.
                initPositionTimer();
                initMusicPlayerControllersViewModels();

                // Shows a warning when the reported media player version is below 10; construction
                // continues either way.
                if (LoginSession.Instance.MediaManager.MediaPlayerVersion < 10)
                {
                    WindowsManager.Instance.MessageAndErrorWindowsManagerObj.ShowMessage_WMPTooOld();
                }
                CloseWindowSequence = eCloseWindowSequence.Close;
            }
        }

        /// <summary>
        /// Subscribes to every service event before calling ConnectToService, so state changes
        /// raised during connection already reach the handlers.
        /// disconnectFromMusicPlayerControllerService removes exactly these five handlers.
        /// </summary>
        private void connectToMusicPlayerControllerService()
        {
            MusicPlayerControllerService.CurrentlyPlayingChanged += MusicPlayerControllerService_CurrentlyPlayingChanged;
            MusicPlayerControllerService.PlayerStateChanged += MusicPlayerControllerService_PlayerStateChanged;
            MusicPlayerControllerService.SoundVolumeChanged += MusicPlayerControllerService_SoundVolumeChanged;
            MusicPlayerControllerService.PlayerConnectionStateChanged += MusicPlayerControllerService_PlayerConnectionStateChanged;
            MusicPlayerControllerService.CurrentlyPlayingAlbumCoverPathChanged += MusicPlayerControllerService_CurrentlyPlayingAlbumCoverPathChanged;

            MusicPlayerControllerService.ConnectToService();
            // Get current sound volume
            try
            {
                // The service reports 0–100, so 65 becomes 0.65. Setting PlayerVolume also runs
                // PlayerVolumeChanged, which writes the same value back to the service.
                PlayerVolume = MusicPlayerControllerService.SoundVolume / 100.0;
            }
            catch (Exception)
            {
                //none – ignore and don't crash, this is not a critical feature
            }
            // Read after connecting so the service can report its own capability.
            MuteFeatureAvailable = MusicPlayerControllerService.MuteFeatureAvailable;

        }

        /// <summary>
        /// Resets every piece of song-related UI state and removes the handlers added by
        /// connectToMusicPlayerControllerService. It does not call DisconnectFromService; that
        /// happens only in WindowClosed.
        /// </summary>
        private void disconnectFromMusicPlayerControllerService()
        {
            m_mediaElementPositionTimer.Stop();
            // The Song instance's text is blanked before the reference is dropped, so anything
            // still bound to that same object shows empty fields.
            if (CurrentlyPlaying != null)
            {
                CurrentlyPlaying.Artist = string.Empty;
                CurrentlyPlaying.Album = string.Empty;
                CurrentlyPlaying.Title = string.Empty;
                CurrentlyPlaying = null;
            }
            // The remaining resets return the UI to its no-player defaults: default cover, no time
            // text, unmuted, and mute shown as available.
            AlbumCover = m_DefaultAlbumCover;
            CurrentSongTimeLeft = string.Empty;
            IsMuted = false;
            MuteFeatureAvailable = true;
            MusicPlayerControllerService.CurrentlyPlayingChanged -= MusicPlayerControllerService_CurrentlyPlayingChanged;
            MusicPlayerControllerService.PlayerStateChanged -= MusicPlayerControllerService_PlayerStateChanged;
            MusicPlayerControllerService.SoundVolumeChanged -= MusicPlayerControllerService_SoundVolumeChanged;
            MusicPlayerControllerService.PlayerConnectionStateChanged -= MusicPlayerControllerService_PlayerConnectionStateChanged;
            MusicPlayerControllerService.CurrentlyPlayingAlbumCoverPathChanged -= MusicPlayerControllerService_CurrentlyPlayingAlbumCoverPathChanged;
        }

        /// <summary>
        /// Builds the list of selectable players from application resources, then restores the last
        /// used player from settings or falls back to the first entry.
        /// </summary>
        private void initMusicPlayerControllersViewModels()
        {
            MusicPlayersViewModels = new List<MusicPlayerControllerViewModel>();

            // Resource keys are "MusicPlayerControllerViewModel_" plus the enum name, for example
            // "MusicPlayerControllerViewModel_Spotify"; TryFindResource yields null when no such
            // resource exists.
            MusicPlayerControllerViewModel windowsMediaPlayerVM = Application.Current.TryFindResource("MusicPlayerControllerViewModel_" + eMusicPlayerServiceType.WMP) as MusicPlayerControllerViewModel;
            MusicPlayerControllerViewModel itunesMediaPlayerVM = Application.Current.TryFindResource("MusicPlayerControllerViewModel_" + eMusicPlayerServiceType.Itunes) as MusicPlayerControllerViewModel;
            MusicPlayerControllerViewModel deezerMediaPlayerVM = Application.Current.TryFindResource("MusicPlayerControllerViewModel_" + eMusicPlayerServiceType.Deezer) as MusicPlayerControllerViewModel;
            MusicPlayerControllerViewModel spotifyMediaPlayerVM = Application.Current.TryFindResource("MusicPlayerControllerViewModel_" + eMusicPlayerServiceType.Spotify) as MusicPlayerControllerViewModel;
            MusicPlayerControllerViewModel pandoraMediaPlayerVM = Application.Current.TryFindResource("MusicPlayerControllerViewModel_" + eMusicPlayerServiceType.Pandora) as MusicPlayerControllerViewModel;
            MusicPlayersViewModels.Add(windowsMediaPlayerVM);
            MusicPlayersViewModels.Add(itunesMediaPlayerVM);
            MusicPlayersViewModels.Add(deezerMediaPlayerVM);
            MusicPlayersViewModels.Add(spotifyMediaPlayerVM);
            MusicPlayersViewModels.Add(pandoraMediaPlayerVM);

            // The saved value uses the same enum-name suffix, so it maps directly to one of the
            // resource keys above.
            if (SettingsBL.StaticGeneral.LastMusicPlayer.Value != null)
            {
                MusicPlayerControllerViewModel lastMusicControllerViewModel = Application.Current.TryFindResource("MusicPlayerControllerViewModel_" + SettingsBL.StaticGeneral.LastMusicPlayer.Value) as MusicPlayerControllerViewModel;
                if (lastMusicControllerViewModel != null)
                {
                    SelectedPlayerViewModel = lastMusicControllerViewModel;
                }
                else
                {
                    // A saved value with no matching resource also falls back to the first entry,
                    // the WMP one.
                    SelectedPlayerViewModel = MusicPlayersViewModels[0];
                }
            }
            else
            {
                SelectedPlayerViewModel = MusicPlayersViewModels[0];
            }
        }

        /// <summary>
        /// Applies the cover file the service reports for the current song; setAlbumCoverFromFile
        /// does nothing when the file is missing and shows the cover only if that song is still
        /// current.
        /// </summary>
        private void MusicPlayerControllerService_CurrentlyPlayingAlbumCoverPathChanged(object sender, System.EventArgs e)
        {
            // Only set the album cover if it's still the same album cover. This is supposed to handle
            // an accident the user performed several song changes fast.
            if (CurrentlyPlaying != null)
            {
                setAlbumCoverFromFile(CurrentlyPlaying, CurrentlyPlaying.AlbumCoverPath);
            }
        }

        /// <summary>
        /// On any error bit, handlers are removed before the new state is published, so the UI can
        /// show the error and offer Try Again, which reconnects.
        /// </summary>
        private void MusicPlayerControllerService_PlayerConnectionStateChanged(object sender, EventArgs e)
        {
            // PlayerConnectionState is a flag set; any bit shared with ConnectionErrorFlags counts
            // as a connection error.
            if ((MusicPlayerControllerService.PlayerConnectionState & ePlayerConnectionState.ConnectionErrorFlags) != 0)
            {
                disconnectFromMusicPlayerControllerService();
            }

            PlayerConnectionState = MusicPlayerControllerService.PlayerConnectionState;
        }

        /// <summary>
        /// Keeps the saved volume and the slider in sync with changes made in the player itself,
        /// both as a 0.0–1.0 fraction.
        /// </summary>
        private void MusicPlayerControllerService_SoundVolumeChanged(object sender, EventArgs e)
        {
            // Setting PlayerVolume below also sends SetSoundVolume back to the service with the
            // same value.
            SettingsBL.StaticGeneral.MusicPlayer_Volume.Value = MusicPlayerControllerService.SoundVolume / 100.0;
            PlayerVolume = MusicPlayerControllerService.SoundVolume/100.0;
        }

        void MusicPlayerControllerService_PlayerStateChanged(object sender, EventArgs e)
        {
            syncIsPlayingState();
        }

        /// <summary>
        /// Every state other than Playing maps to not playing. Because IsMusicPlaying has a change
        /// callback, a changed value also calls Play or Pause on the service and starts or stops
        /// the timer.
        /// </summary>
        private void syncIsPlayingState()
        {
            if (MusicPlayerControllerService.PlayerState == ePlayerState.Playing)
            {
                IsMusicPlaying = true;
            }
            else
            {
                IsMusicPlaying = false;
            }
        }

        /// <summary>
        /// Events that report no song are ignored here, so the last shown song stays on screen
        /// until a new one arrives.
        /// </summary>
        void MusicPlayerControllerService_CurrentlyPlayingChanged(object sender, EventArgs e)
        {
            if (MusicPlayerControllerService != null && MusicPlayerControllerService.CurrentlyPlayingSong != null)
            {
                syncCurrentlyPlayingSong();
            }
        }
        
        /// <summary>
        /// Pulls the service's current song into CurrentlyPlaying, updates the time and play state,
        /// and resolves a cover in this order: the song's own AlbumCover, its AlbumCoverPath file,
        /// the cache file named after AlbumArtKey, and finally a background web fetch. Any
        /// exception is logged and swallowed.
        /// </summary>
        private void syncCurrentlyPlayingSong()
        {
            try
            {
                if (MusicPlayerControllerService != null)
                {
                    // Cleared first because a dependency property raises no change when the same
                    // Song instance is set again; the null in between forces bindings to refresh.
                    CurrentlyPlaying = null;
                    CurrentlyPlaying = MusicPlayerControllerService.CurrentlyPlayingSong;
                    calcCurrentlyPlayingSongTimeLeft();
                    if (CurrentlyPlaying != null)
                    {
                        syncIsPlayingState();
                        // The ticker animates only when the combined artist and album text is
                        // non-empty.
                        ShouldAnimateTicker = !string.IsNullOrEmpty(CurrentlyPlaying.ArtistAndAlbum);

                        if (CurrentlyPlaying.AlbumCover != null)
                        {
                            AlbumCover = CurrentlyPlaying.AlbumCover;
                        }
                        else
                        {
                            try
                            {
                                // The Bitmap is disposed once converted, which releases the file
                                // that GDI+ keeps locked while the Bitmap is alive.
                                if (!string.IsNullOrEmpty(CurrentlyPlaying.AlbumCoverPath) && File.Exists(CurrentlyPlaying.AlbumCoverPath))
                                {
                                    try
                                    {
                                        using (Bitmap albumCoverBitmap = new Bitmap(CurrentlyPlaying.AlbumCoverPath))
                                        {
                                            CurrentlyPlaying.AlbumCover = ConvertFromBitmap(albumCoverBitmap);
                                            RefreshAlbumCoverIfNessecary(CurrentlyPlaying);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        s_Logger.HandleCatch(ex, "Unable to use cached album cover (1)");
                                    }
                                }

                                // Falls through to the cache file only when the song's own cover
                                // path gave no image.
                                if(CurrentlyPlaying.AlbumCover == null)
                                {
                                    string albumArtKey = CurrentlyPlaying.AlbumArtKey;

                                    // Cache files are named AlbumArtKey plus ".png" inside the
                                    // album art cache folder.
                                    string albumArtCacheFile = Path.Combine(SettingsManager.AlbumArtCacheFolder, albumArtKey + ".png");
                                    if (File.Exists(albumArtCacheFile))
                                    {
                                        s_Logger.LogVerbose("Setting album cover from cache folder: " + albumArtCacheFile);
                                        try
                                        {
                                            using (Bitmap albumCoverBitmap = new Bitmap(albumArtCacheFile))
                                            {
                                                CurrentlyPlaying.AlbumCover = ConvertFromBitmap(albumCoverBitmap);
                                                RefreshAlbumCoverIfNessecary(CurrentlyPlaying);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            s_Logger.HandleCatch(ex, "Unable to use cached album cover (2)");

                                            // A cache file that fails to load is treated as
                                            // corrupt and deleted, so a later sync can fetch and
                                            // cache the cover again.
                                            try
                                            {
                                                File.Delete(albumArtCacheFile);
                                            }
                                            catch (Exception ex2)
                                            {
                                                s_Logger.HandleCatch(ex2, "Unable to delete cached album cover (1)");
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                s_Logger.HandleCatch(ex, "Unable to use cached album cover (3)");
                            }

                            // No local cover was found: a web fetch starts in the background, and
                            // a placeholder is shown until RefreshAlbumCoverIfNessecary swaps in
                            // the result.
                            if (CurrentlyPlaying.AlbumCover == null)
                            {
                                // Both album and artist are required to build the lookup URL;
                                // without them only the placeholder is shown.
                                if (!string.IsNullOrEmpty(CurrentlyPlaying.Album) && !string.IsNullOrEmpty(CurrentlyPlaying.Artist))
                                {
                                    fetchAlbumCoverFromWebAsync(CurrentlyPlaying);
                                }

                                // The folder cover, when one has been set, is preferred over the
                                // built-in default as the placeholder.
                                if (FolderAlbumCover != null)
                                {
                                    AlbumCover = FolderAlbumCover;
                                }
                                else
                                {
                                    AlbumCover = m_DefaultAlbumCover;
                                }
                            }

                        }
                    }
                    else
                    {
                        // With no current song the play toggle is forced off, which also pauses
                        // the service through isMusicPlayingChanged.
                        AlbumCover = m_DefaultAlbumCover;
                        IsMusicPlaying = false;
                    }
                }

            }
            catch (Exception ex)
            {
                s_Logger.HandleCatch(ex, "Unable to sync currently playing song: " + ex);
            }
        }


        /// <summary>
        /// The timer is only created and wired here; it starts when playback starts in
        /// isMusicPlayingChanged.
        /// </summary>
        private void initPositionTimer()
        {
            m_mediaElementPositionTimer = new DispatcherTimer();
            m_mediaElementPositionTimer.Interval = TimeSpan.FromMilliseconds(500);
            m_mediaElementPositionTimer.Tick += mediaElementPositionTimer_Tick;

        }

        void mediaElementPositionTimer_Tick(object sender, EventArgs e)
        {
            calcCurrentlyPlayingSongTimeLeft();
        }

        /// <summary>
        /// Recomputes the remaining-time text from the service's track length and position, both in
        /// seconds. It stops the timer whenever the value cannot be computed.
        /// </summary>
        private void calcCurrentlyPlayingSongTimeLeft()
        {
            // Only the exact Connected state counts; any other state clears the text and stops the
            // timer.
            if (MusicPlayerControllerService != null && MusicPlayerControllerService.PlayerConnectionState == ePlayerConnectionState.Connected)
            {
                // A length of zero or less means no known track length, so the timer is stopped
                // and the last text is left unchanged.
                if (MusicPlayerControllerService.CurrentTrackLength > 0)
                {
                    // Example: length 245 and position 100 give 145 seconds, which becomes 2
                    // minutes 25 seconds, shown as "02:25".
                    int timeLeft = MusicPlayerControllerService.CurrentTrackLength - MusicPlayerControllerService.CurrentPosition;

                    TimeSpan t = TimeSpan.FromSeconds(timeLeft);
                    CurrentSongTimeLeft = string.Format("{0:00}:{1:00}", t.Minutes, t.Seconds);
                }
                else
                {
                    m_mediaElementPositionTimer.Stop();
                }
            }
            else
            {
                CurrentSongTimeLeft = string.Empty;
                m_mediaElementPositionTimer.Stop();
            }
        }

        /// <summary>
        /// Shows a song's cover only if that same Song is still the current one, so a late cover
        /// for an earlier song cannot overwrite the display after a quick track change.
        /// </summary>
        public void RefreshAlbumCoverIfNessecary(Song i_Song)
        {
            if (CurrentlyPlaying == i_Song && i_Song.AlbumCover != null)
            {
                AlbumCover = i_Song.AlbumCover;
            }
        }

        /// <summary>
        /// Loads a cover file onto the given song, then shows it if the song is still current; an
        /// unreadable file is logged and deleted.
        /// </summary>
        private void setAlbumCoverFromFile(Song i_Song, string albumArtCacheFile)
        {
            if (File.Exists(albumArtCacheFile))
            {
                s_Logger.LogVerbose("Setting album cover from cache folder: " + albumArtCacheFile);
                try 
                {
                    using (Bitmap albumCoverBitmap = new Bitmap(albumArtCacheFile))
                    {
                        i_Song.AlbumCover = ConvertFromBitmap(albumCoverBitmap);
                        RefreshAlbumCoverIfNessecary(i_Song);
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.HandleCatch(ex, "Unable to use cached album cover (4)");
                    
                    //The cache is corrupted - delete it.
                    try
                    {
                        File.Delete(albumArtCacheFile);
                    }
                    catch (Exception ex2)
                    {
                        s_Logger.HandleCatch(ex2, "Unable to delete cached album cover (2)");
                    }
                }
            }
        }

        /// <summary>
        /// Public and static so other code can convert System.Drawing bitmaps the same way; the
        /// conversion is done by GeneralUtils.
        /// </summary>
        public static ImageSource ConvertFromBitmap(Bitmap i_Bitmap)
        {
            return GeneralUtils.ConvertBitmapToImageSourceAndFreeze(i_Bitmap);
        }
        
        /// <summary>
        /// Deduplicates web cover requests per AlbumArtKey: the first song for a key starts one
        /// background fetch, and later songs with the same key reuse a cover already held by the
        /// first queued song or join the queue.
        /// </summary>
        private void fetchAlbumCoverFromWebAsync(Song i_Song)
        {
            try
            {
                if (m_CoverfetchingWebRequestsQueue == null)
                {
                    m_CoverfetchingWebRequestsQueue = new Dictionary<string, List<Song>>();         
                }

                string coverFetchKey = i_Song.AlbumArtKey;
                // Example: songs A and B share an album. A creates the entry [A] and starts the
                // fetch; B arrives before the result and is appended, giving [A, B]; when the
                // fetch completes, both receive the image.
                if (m_CoverfetchingWebRequestsQueue.ContainsKey(coverFetchKey))
                {
                    // A song already in the queue is not added twice.
                    if (m_CoverfetchingWebRequestsQueue[coverFetchKey] != null && !m_CoverfetchingWebRequestsQueue[coverFetchKey].Contains(i_Song))
                    {

                        // When the first queued song already has a cover, it is copied directly
                        // and no request is made.
                        if (m_CoverfetchingWebRequestsQueue[coverFetchKey][0].AlbumCover != null)
                        {
                            i_Song.AlbumCover = m_CoverfetchingWebRequestsQueue[coverFetchKey][0].AlbumCover;
                            RefreshAlbumCoverIfNessecary(i_Song);
                            s_Logger.LogVerbose("Setting album cover from memory cache: " + coverFetchKey);
                        }
                        else
                        {
                            m_CoverfetchingWebRequestsQueue[coverFetchKey].Add(i_Song);
                        }
                    }
                }
                else
                {
                    // A new key gets its own list and a delegate BeginInvoke call, which runs
                    // getAndCacheAlbumArtFromLastFm on a thread-pool thread so the UI is not
                    // blocked by the network.
                    m_CoverfetchingWebRequestsQueue.Add(coverFetchKey, new List<Song>{i_Song});

                    // Call an anonymous thread
                    new Action<Song, string>(getAndCacheAlbumArtFromLastFm).BeginInvoke(i_Song, coverFetchKey, null, null);
                }

                
            }
            catch (Exception ex)
            {
                s_Logger.HandleCatch(ex, "Unable to set album cover");
            }
        }


        // This is an atomic action (may take time). 
        // - Key - The album artist and album!
        private void getAndCacheAlbumArtFromLastFm(Song i_Song, string i_CoverFetchKey)
        {
            try
            {
                // Artist and album are URI-escaped so spaces and symbols survive in the query
                // string.
                string url = string.Format(k_LastFMUrl, Uri.EscapeDataString(i_Song.Artist), Uri.EscapeDataString(i_Song.Album));
                byte[] imgData = getAlbumCoverDataFromLastFm(url);
                // A null result means the response had no usable image URL; nothing is marshalled
                // and any queued songs keep their placeholder.
                if(imgData == null)
                {
                    return;
                }

                // Invoke blocks this worker until cacheAndSetSongAlbumArt has run on the
                // dispatcher thread, where the dependency properties and the request queue are
                // touched.
                Dispatcher.Invoke(new Action<Song, string, byte[]>(cacheAndSetSongAlbumArt), i_Song, i_CoverFetchKey, imgData);
            }
            catch (Exception ex)
            {
                s_Logger.HandleCatch(ex, "Unable to get cover from last.fm (async)");
            }
        }

   

        /// <summary>
        /// Decodes the downloaded bytes, writes them to the cache as PNG, gives the image to every
        /// song queued under the key, and then removes the key so the next request for that album
        /// starts fresh.
        /// </summary>
        private void cacheAndSetSongAlbumArt(Song i_Song, string i_CoverFetchKey, byte[] imgData)
        {
            try
            {
                Stream hpStream = new MemoryStream(imgData);
                
                // Frozen so the image becomes read-only and can be shared by every queued song and
                // by the bound UI.
                var img = BitmapFrame.Create(hpStream);
                img.Freeze();
                

                // Save image to cache folder.
                ensureIxneviaCacheFolder();

                // The file name is the key with its extension changed to .png; whatever format was
                // downloaded is re-encoded as PNG below.
                string albumArtCacheFile = Path.Combine(SettingsManager.AlbumArtCacheFolder, Path.ChangeExtension(i_CoverFetchKey, ".png"));

                try
                {
                    PngBitmapEncoder singleframePNGEncoder = new PngBitmapEncoder();
                    singleframePNGEncoder.Frames.Add(img);
                    using (FileStream fs = new FileStream(albumArtCacheFile, FileMode.Create))
                    {
                        singleframePNGEncoder.Save(fs);
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.HandleCatch(ex, "Unable to store album art in cache folder - " + albumArtCacheFile);
                }

                // A failed cache write is only logged; the image is still applied to the waiting
                // songs in memory.
                foreach (Song song in m_CoverfetchingWebRequestsQueue[i_CoverFetchKey])
                {
                    s_Logger.LogVerbose("Setting Album cover from last.FM to: " + i_CoverFetchKey + " - " + song.Title);
                    song.AlbumCover = (ImageSource)img;
                    RefreshAlbumCoverIfNessecary(song);
                }

                // Removing the key ends deduplication for this album; later songs normally find
                // the cache file in syncCurrentlyPlayingSong before reaching the web fetch.
                m_CoverfetchingWebRequestsQueue[i_CoverFetchKey].Clear();
                m_CoverfetchingWebRequestsQueue.Remove(i_CoverFetchKey);
            }
            catch (Exception ex)
            {
                s_Logger.HandleCatch(ex, "Unable to store album art in cache folder");
            }
        }

        /// <summary>
        /// Creates the cache folder when missing; a failure is only logged, so the PNG save that
        /// follows fails and is logged on its own.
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
        /// Loads the XML response from the URL, takes the text of the first image element with size
        /// "medium" under lfm/album, and downloads the image at that address. It returns null when
        /// the element or its text is missing, and lets network or XML errors propagate to the
        /// caller.
        /// </summary>
        private static byte[] getAlbumCoverDataFromLastFm(string i_Url)
        {
            using (XmlReader reader = XmlReader.Create(i_Url))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(reader);

                // select the node
                XmlNode node = xmlDoc.SelectSingleNode("//lfm/album/image[@size='medium']");
                if (node != null)
                {
                    string url = node.InnerText;
                    if (!string.IsNullOrEmpty(url))
                    {
                        byte[] imgData = WebHelper.DownloadData(url);
                        return imgData;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Called when the window closes: the play toggle is set to false, which pauses a connected
        /// service through isMusicPlayingChanged, and then the service connection is closed.
        /// </summary>
        internal void WindowClosed()
        {
            IsMusicPlaying = false;
            if(MusicPlayerControllerService != null)
            {
                MusicPlayerControllerService.DisconnectFromService();
            }
        }
    }
}
