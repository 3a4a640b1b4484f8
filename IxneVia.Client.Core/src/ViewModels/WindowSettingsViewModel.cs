using System.Collections.Generic;
using System.Linq;
using IxneVia.Client.Core.Capture;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.CommonUtils;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// The view model of the settings window, whose pages (UserControlSettingsPage*) bind to it.
    /// Each page asks it to read its data again when the page is shown.
    /// </summary>
    public class WindowSettingsViewModel : BaseWindowViewModel
    {
        public WindowSettingsViewModel()
            : base("WindowSettings")
        {
        }

        /// <summary>The client's hotkeys (the hotkeys page).</summary>
        public List<IxneviaHotKey> IxneviaHotkeys { get; private set; }

        /// <summary>The hotkeys the apps declare (the hotkeys page).</summary>
        public List<IxneviaExtensionHotKey> ExtensionsHotkeys { get; private set; }

        /// <summary>Where videos are saved (the video page).</summary>
        public string VideoCapturesFolder { get; private set; }

        /// <summary>Where screenshots are saved (the video page).</summary>
        public string ScreenCapturesFolder { get; private set; }

        /// <summary>The update channel of this installation (the support page).</summary>
        public string ChannelName { get; private set; }

        /// <summary>The active playback devices (the sound page).</summary>
        public List<PlaybackAudioDeviceViewModel> PlaybackAudioDevices { get; private set; }

        /// <summary>
        /// Reads the active playback devices; each gets the number of the wave-out device whose
        /// (cut) name starts its name, or -1, the default device, when none does.
        /// </summary>
        public void FetchSoundData()
        {
            MMDevice defaultRecord, defaultPlayback;
            PlaybackAudioDevices = Settings.GetAudioDevicesInternal(out defaultRecord, out defaultPlayback).Where(d => d.can_playback)
                .Select(d => new PlaybackAudioDeviceViewModel(new AudioDeviceViewModel(d), Enumerable.Range(0, WaveOut.DeviceCount)
                    .Where(i => d.display_name.StartsWith(WaveOut.GetCapabilities(i).ProductName)).DefaultIfEmpty(-1).First())).ToList();
            OnPropertyChanged(nameof(PlaybackAudioDevices));
        }

        public void FetchIxneviaHotkeys()
        {
            IxneviaHotkeys = SettingsBL.StaticHotKeys.HotKeys.Value;
            ExtensionsHotkeys = SettingsBL.StaticHotKeys.ExtensionHotKeys.Value;
            OnPropertyChanged(nameof(IxneviaHotkeys));
            OnPropertyChanged(nameof(ExtensionsHotkeys));
        }

        public void FetchCaptureData()
        {
            VideoCapturesFolder = SettingsBL.StaticGeneral.Folders_VideoCapturesFolder.Value;
            ScreenCapturesFolder = SettingsBL.StaticGeneral.Folders_ScreenCapturesFolder.Value;
            OnPropertyChanged(nameof(VideoCapturesFolder));
            OnPropertyChanged(nameof(ScreenCapturesFolder));
        }

        /// <summary>
        /// Reads the installation's update channel.
        /// </summary>
        public void SetChannel()
        {
            ChannelName = ClientIxneviaInfo.CurrentSession.Channel;
            OnPropertyChanged(nameof(ChannelName));
        }

        /// <summary>
        /// Makes the given channel the installation's update channel.
        /// </summary>
        public void SetChannelUpdated(string i_ChannelName)
        {
            ClientIxneviaInfo.CurrentSession.Channel = i_ChannelName;
            SetChannel();
        }
    }
}
