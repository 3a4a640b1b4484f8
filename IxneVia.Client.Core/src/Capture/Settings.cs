/*
 * Turns streaming and replay request parameters into the native StreamParams used for capture,
 * filling in video, encoder, audio, desktop-capture and custom-parameter options.
 * CreateGeneralSettingsCommon builds the shared part by bounding the video values, resolving the
 * encoder and building the audio options. The two CreateGeneralSettings overloads then add either
 * the replay tail length or the desktop-capture and window-capture overrides. The separate Apply*
 * and AdjustOOPOSetting helpers change an already built StreamParams or ExtraVideoParams, so they
 * are meant to run after one of the builders. Audio device defaults come from the Windows Core
 * Audio endpoints through NAudio, and encoder support is looked up on the logged-in session's
 * streaming overlay service.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Managers;
using Ixnevia.ODK.Common.ODKv2API.Streaming;
using NAudio.CoreAudioApi;
using OWServerCLIWrapper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using eMouseCaptureMethod = IxneVia.Client.BL.OverlayAdapters.eMouseCaptureMethod;

namespace IxneVia.Client.Core.Capture
{
    /// <summary>
    /// Holds no instance state; every member except the constructor is static, and the one shared
    /// field is the logger.
    /// </summary>
    public sealed class Settings
    {
        private static readonly ILogger _logger = LogHelper.GetLogger(false);

        public Settings() { }

        /// <summary>
        /// Returns false with error set only when encoder resolution fails, and outStreamParams is
        /// assigned before that point either way. Desktop capture is left off in AUTO state here,
        /// and only the StreamParams overload overrides it.
        /// </summary>
        public static bool CreateGeneralSettingsCommon(ODKv2API.BaseStreamParams odkStreamParams, eStreamType provider, out StreamParams outStreamParams, out string error)
        {
            error = string.Empty;

            outStreamParams = new StreamParams
            {
                StreamType = provider,
                Quota = odkStreamParams.quota,
            };

            // The audio options are built before the video options, so an audio failure (for
            // example, a null audio section throwing) stops the build before any encoder lookup.
            applyAudioStreamingSettings(odkStreamParams.audio, ref outStreamParams);

            var odkVideoParams = odkStreamParams.GetVideoOption();

            // A max_kbps of 0 means "use the user's video settings page value", and that value
            // still goes through the 2000–50000 range check below.
            var videoOptions = new StreamingVideoOptions()
            {
                autoCalcKbps        = odkVideoParams.auto_calc_kbps,
                maxKbps             = (uint)(odkVideoParams.max_kbps == 0 ? SettingsBL.StaticGeneral.VideoSettingsPage_MaxVideoKbps.Value : odkVideoParams.max_kbps),
                fps                 = (uint)odkVideoParams.fps,
                notifyDroppedFramesRatio = odkVideoParams.notify_dropped_frames_ratio,
                testDropFramesInterval = odkVideoParams.test_drop_frames_interval,
                width               = (uint)odkVideoParams.width,
                height              = (uint)odkVideoParams.height,
                compatibilityMode   = false,
                OOPOWindowCapture = new OOPOWindowCaptureSettings
                {
                    DisableWGCWindowCapture = odkVideoParams.IsOOPOWindowCaptureDisabled(),
                    DisableIxneviaWindowCapture = odkVideoParams.IsOOPOIxneviaWindowCaptureDisabled()
                },
                keepGameCapturOnLostFocus = odkVideoParams.keep_game_capture_on_lost_focus
            };

            // Intervals under one second are replaced with 5000, so 0 or 999 both become 5000,
            // while 1000 is kept.
            if (videoOptions.testDropFramesInterval < 1000)
            {
                videoOptions.testDropFramesInterval = 5000;
            }

            // The ratio must lie in (0, 1]; 0, negative values or 1.2 all fall back to 0.5, and
            // exactly 1 is kept.
            if (videoOptions.notifyDroppedFramesRatio <= 0 || videoOptions.notifyDroppedFramesRatio > 1)
            {
                videoOptions.notifyDroppedFramesRatio = 0.5;
            }

            // For example, max_kbps 0 with a settings value of 1500 gives 1500, which is out of
            // range and becomes 8000; a request of 60000 also becomes 8000.
            if (videoOptions.maxKbps < 2000 || videoOptions.maxKbps > 50000) // valid settings for bitrate 2000-50000
            {
                videoOptions.maxKbps = 8000;
            }

            // Runs after the numeric bounds, so a failed encoder leaves error set and the video
            // options are never attached to outStreamParams.
            if (!applyEncoderSettings(odkVideoParams, ref videoOptions, ref error))
                return false;

            // A request with no peripherals section captures the mouse in both modes; otherwise
            // the requested enum value is cast straight across.
            videoOptions.captureMouse       = (eMouseCaptureMethod)(odkStreamParams.peripherals == null ? (int)eMouseCaptureMethod.MOUSE_CAPTURE_BOTH : (int)odkStreamParams.peripherals.capture_mouse_cursor);

            videoOptions.desktopCaptureOptions = new StreamingDesktopCaptureOptions()
            {
                captureDesktop      = false,
                state               = eDesktopCaptureMethod.DESKTOP_CAPTURE_AUTO
            };

            outStreamParams.VideoOptions    = videoOptions;

            return true;
        }

        public static bool CreateGeneralSettings(ODKv2API.ReplayStreamParams odkStreamParams, out StreamParams outStreamParams, out string error)
        {
            error = string.Empty;
            if (!CreateGeneralSettingsCommon(odkStreamParams, eStreamType.ST_REPLAY, out outStreamParams, out error))
                return false;

            // buffer_length is the replay buffer length, copied unchanged into the tail length in
            // milliseconds.
            outStreamParams.VideoOptions.replayTailMS = (uint)odkStreamParams.video.buffer_length;

            return true;
        }

        public static bool CreateGeneralSettings(ODKv2API.StreamParams odkStreamParams, eStreamType provider, out StreamParams outStreamParams, out string error)
        {
            error = string.Empty;

            if (!CreateGeneralSettingsCommon(odkStreamParams, provider, out outStreamParams, out error))
                return false;

            // Builds AudioOptions a second time from the same audio section, and the options made
            // by the common builder are passed into ExtraAudioParams.FromAudioSettings as the
            // prior value.
            applyAudioStreamingSettings(odkStreamParams.audio, ref outStreamParams);
            // Replaces the AUTO/no-capture desktop options set by the common builder whenever the
            // request has a capture_desktop section.
            OverrideDesktopCaptureSetting(odkStreamParams.video, ref outStreamParams);
            // These window-capture flags and keep-on-lost-focus are read from
            // odkStreamParams.video and overwrite the values the common builder took from
            // GetVideoOption().
            outStreamParams.VideoOptions.OOPOWindowCapture.DisableWGCWindowCapture = odkStreamParams.video.IsOOPOWindowCaptureDisabled();
            outStreamParams.VideoOptions.OOPOWindowCapture.DisableIxneviaWindowCapture = odkStreamParams.video.IsOOPOIxneviaWindowCaptureDisabled();
            outStreamParams.VideoOptions.keepGameCapturOnLostFocus = odkStreamParams.video.keep_game_capture_on_lost_focus;

            return true;
        }

        /// <summary>
        /// Merges two optional sources of encoder custom parameters into one JObject, and leaves
        /// the target unchanged when both are absent or when anything throws, since exceptions are
        /// logged and swallowed.
        /// </summary>
        public static void ApplyEncoderCustomParameters(ODKv2API.StreamingVideoEncoderSettings encoderSetting, ref ExtraVideoParams videoEncoderExtraParameters)
        {
            try
            {
                if (encoderSetting == null) { return; }

                object encoderCustomParameters = encoderSetting.custom_paramters;
                // The config may not be a StreamingVideoEncoderSettingsBase, in which case only
                // the top-level custom parameters are used.
                object encoderConfigCustomParameters = (encoderSetting.config as ODKv2API.StreamingVideoEncoderSettingsBase)?.custom_parameters;

                if (encoderCustomParameters == null && encoderConfigCustomParameters == null)
                    return;

                // An empty anonymous object stands in for the missing side, so either side can be
                // absent without special handling.
                var encoderConfigCustomParametersObj = JObject.FromObject(encoderConfigCustomParameters ?? new { });
                var encoderCustomParametersObj = JObject.FromObject(encoderCustomParameters ?? new { });

                // Json.NET Merge writes the config's properties into the top-level object, so a
                // key present in both ends up with the config's value. For example, {a:1,b:2}
                // merged with {b:5} gives {a:1,b:5}.
                encoderCustomParametersObj?.Merge(encoderConfigCustomParametersObj);
                videoEncoderExtraParameters.CustomEncoderParameters = encoderCustomParametersObj;
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("fail to set encoder custom parameters", ex);
            }
        }

        /// <summary>
        /// Returns true when it replaced the desktop-capture options and false when it kept the
        /// existing ones, which happens only if the request has no capture_desktop section and
        /// options already exist.
        /// </summary>
        public static bool OverrideDesktopCaptureSetting(ODKv2API.BaseVideoOptions odkVideoParams, ref StreamParams outStreamParams)
        {
            bool captureDesktopNotNull = odkVideoParams != null && odkVideoParams.capture_desktop != null;
            IntPtr monitorHandle = IntPtr.Zero;
            if (captureDesktopNotNull &&  odkVideoParams.capture_desktop.enable)
            {
                var monitors = MonitorsUtils.GetMonitorsList();
                // A missing monitor_id means monitor 0, and an id past the end is clamped to the
                // last monitor; with 3 monitors, id 5 selects index 2.
                var monitorId = Math.Min(monitors.Count - 1, odkVideoParams.capture_desktop.monitor_id ?? 0);
                monitorHandle = monitors[monitorId].handle;
            }

            // With no capture_desktop section and no existing options, this still creates options
            // with capture off and AUTO state.
            if (captureDesktopNotNull || outStreamParams.VideoOptions.desktopCaptureOptions == null)
            {
                outStreamParams.VideoOptions.desktopCaptureOptions = new StreamingDesktopCaptureOptions()
                {
                    captureDesktop = captureDesktopNotNull && odkVideoParams.capture_desktop.enable,
                    desktopMonitorHandle = (uint)(int)monitorHandle,
                    state = captureDesktopNotNull && odkVideoParams.capture_desktop.force_capture ? eDesktopCaptureMethod.DESKTOP_CAPTURE_FORCE : eDesktopCaptureMethod.DESKTOP_CAPTURE_AUTO
                };
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resolves the requested encoder into videoOptions.encoderConfig. It returns false with a
        /// user-facing error when the config cannot be parsed, the encoder is not in the machine's
        /// supported list, or the factory has no config for it. When no encoder is given, it uses
        /// x264 with the service's default encoder id.
        /// </summary>
        public static bool applyEncoderSettings(ODKv2API.BaseVideoOptions videoParameters, ref StreamingVideoOptions videoOptions, ref string error)
        {
            var overlayService = LoginSession.Instance.OverlayService.Streaming;
            if (videoParameters.encoder == null)
            {
                videoOptions.encoderConfig = new EncoderConfigX264(overlayService.GetDefaultEncoderId());
                return true;
            }

            try
            {
                // ParseConfig must succeed before name and config are read below, and its
                // serialization errors are reported with the JSON path of the bad field.
                videoParameters.encoder.ParseConfig();
            }
            catch (JsonSerializationException ex)
            {
                error = $"Invalid encoder setting (path: '{ex.Path}):  {ex.InnerException?.Message ?? ex.Message}'";
                _logger.LogErrorEx("encoder setting serialization error", ex);
                return false;
            }
            catch (Exception ex)
            {
                error = "Invalid encoder setting: " + ex.Message;
                _logger.LogErrorEx("Invalid encoder setting", ex);
                return false;
            }

            // AUTO is rewritten to NVIDIA_NVENC on the caller's encoder object, so the request
            // itself is changed and later readers see NVENC.
            if (videoParameters.encoder.name == eStreamEncoder.AUTO)
                videoParameters.encoder.name = eStreamEncoder.NVIDIA_NVENC;

            string selectedEncoder = videoParameters.encoder?.name.ToString() ?? string.Empty;
            // Support is checked by comparing the enum name as a string with the names reported by
            // the service; a null list from the service counts as unsupported.
            var encoderData = overlayService.GetSupportedVideoEncoders()?.FirstOrDefault(e => e.name.Equals(selectedEncoder));

            if (encoderData == null)
            {
                error = $"The {videoParameters.encoder.name} encoder is not supported on this machine.";
                return false;
            }

            var encoderConfigBase = videoParameters.encoder.config as ODKv2API.StreamingVideoEncoderSettingsBase;
            videoOptions.encoderConfig = EncoderConfigFactory.CreateEncoder(overlayService, videoParameters.encoder.name);

            if (videoOptions.encoderConfig == null)
            {
                error = $"Unknown encoder name '{videoParameters.encoder.name}'";
                return false;
            }

            // A missing config or missing keyframe_interval gives a 1-second keyframe interval.
            videoOptions.encoderConfig.KeyframeIntervalInSeconds = (ushort)(encoderConfigBase?.keyframe_interval ?? 1);
            
            var encoderConfigParameters = videoParameters.encoder.config as ODKv2API.StreamingVideoEncoderSettingsBase;
            // Without a base-typed config, the encoder keeps its factory defaults for rate
            // control, preset and profile.
            if (encoderConfigParameters == null)
                return true;

            // 0 is the fallback value when parsing fails, because Enum.TryParse sets the out value
            // to default on failure. A null rate control string is parsed as RC_CBR instead.
            eRateControl rateControl = 0;
            try 
            {
                if (!Enum.TryParse(encoderConfigParameters.GetRateControl() ?? "RC_CBR", out rateControl))
                {
                    _logger.LogWarning($"Fail to convert rate control {encoderConfigParameters.GetRateControl()}, using default");
                }
            }
            catch(Exception ex)
            {
                 _logger.LogErrorEx($"convert rate control {encoderConfigParameters.GetRateControl()} error, using default", ex);
            }

            videoOptions.encoderConfig.SetPramaters(
                rateControl,
                encoderConfigParameters.GetPreset()
                );
            

            // The factory profile is replaced only for an explicit Baseline, Main or High request.
            if (encoderConfigParameters.profile != eStreamEncoderProfile.Auto)
            {
                videoOptions.encoderConfig.profile = ConvertEncoderProfile(encoderConfigParameters.profile, videoOptions.encoderConfig.profile);
            }

            return true;
        }

        /// <summary>
        /// Maps the request profile enum to the native one, returning null for Auto or any value
        /// not listed.
        /// </summary>
        private static eProfiles? ConvertEncoderProfile(eStreamEncoderProfile profile, eProfiles? @default)
        {
            switch (profile)
            {
                case eStreamEncoderProfile.Auto:
                    return null;

                case eStreamEncoderProfile.Baseline:
                    return eProfiles.BASELINE;

                case eStreamEncoderProfile.Main:
                    return eProfiles.MAIN;

                case eStreamEncoderProfile.High:
                    return eProfiles.HIGH;
            }
            return null;
        }

        /// <summary>
        /// Requires a non-null audio section. A null game or mic section means volume 100, a
        /// disabled one means -1, and an enabled one uses its own volume; for example, mic enabled
        /// at 40 gives 40, and mic disabled gives -1.
        /// </summary>
        private static void applyAudioStreamingSettings(ODKv2API.StreamAudioOptions audio, ref StreamParams r_StreamParams)
        {
            GameInfo gameInfo = LoginSession.Instance?.GamesManager?.GetCurrentlyPlayedGame();

            r_StreamParams.AudioOptions = new StreamingAudioOptions()
            {
                GameVolume = audio.game != null ? (audio.game.enable ? audio.game.volume : -1) : 100,
                MicrophoneVolume = audio.mic != null ? (audio.mic.enable ? audio.mic.volume : -1) : 100,
                InputDeviceMono = audio?.mic?.mono ?? false,
                OutputDeviceMono = audio?.game?.mono ?? false,
                OutputDeviceId = string.Empty,
                InputDeviceId = string.Empty,
                Options = ExtraAudioParams.FromAudioSettings(audio, r_StreamParams.AudioOptions, gameInfo)
            };

            MMDevice defaultRecord = null;
            MMDevice defaultPlayback = null;
            // Default devices are enumerated only when some volume could need a device, meaning a
            // legacy game_volume or mic_volume is set or a section volume is above 0.
            bool initializedDefaults =  (audio.game_volume != null || (audio.game != null && audio.game.volume > 0));
            bool initializeDefaultRecord = (audio.mic_volume != null || (audio.mic != null && audio.mic.volume > 0));
            if (initializedDefaults || initializeDefaultRecord)
            {
                GetAudioDevicesInternal(out defaultRecord, out defaultPlayback);
            }
            // Device choice order is the explicit device_id, then the default playback device,
            // then an empty string.
            if (audio.game != null)
                r_StreamParams.AudioOptions.OutputDeviceId = audio.game.device_id != null ? audio.game.device_id : (defaultPlayback != null ? defaultPlayback.ID : "");
            else if (audio.game_volume != null)
            {
                if (defaultPlayback != null)
                    r_StreamParams.AudioOptions.OutputDeviceId = defaultPlayback.ID;
                r_StreamParams.AudioOptions.GameVolume = (int)audio.game_volume;
            }

            // Uses the same device choice order as playback, with the default recording device as
            // the fallback.
            if (audio.mic != null)
                r_StreamParams.AudioOptions.InputDeviceId = audio.mic.device_id != null ? audio.mic.device_id : (defaultRecord != null ? defaultRecord.ID : "");
            else if (audio.mic_volume != null)
            {
                if (defaultRecord != null)
                    r_StreamParams.AudioOptions.InputDeviceId = defaultRecord.ID;
                r_StreamParams.AudioOptions.MicrophoneVolume = (int)audio.mic_volume;
            }

            // Device ids start as empty strings and are only ever set to strings, so these -1
            // resets apply only if a device ID itself is null.
            if (r_StreamParams.AudioOptions.OutputDeviceId == null) r_StreamParams.AudioOptions.GameVolume = -1;
            if (r_StreamParams.AudioOptions.InputDeviceId == null) r_StreamParams.AudioOptions.MicrophoneVolume = -1;
        }

        /// <summary>
        /// Lists active audio endpoints and finds the console-role default capture and render
        /// devices. Each of the three steps swallows its own failure, so the caller can get a
        /// partial or empty list and null defaults.
        /// </summary>
        public static List<AudioDeviceData> GetAudioDevicesInternal(out MMDevice defaultRecord, out MMDevice defaultPlayback)
        {
            defaultRecord = null;
            defaultPlayback = null;

            var deviceList = new List<AudioDeviceData>();
            var deviceEnum = new MMDeviceEnumerator();
            try
            {
                foreach (var device in deviceEnum.EnumerateAudioEndPoints(DataFlow.All, DeviceState.Active))
                {
                    var deviceData = new AudioDeviceData()
                    {
                        display_name = device.FriendlyName,
                        device_id = device.ID,
                        device_state = device.State.ToString(),
                        can_playback = device.DataFlow == DataFlow.Render || device.DataFlow == DataFlow.All,
                        can_record = device.DataFlow == DataFlow.Capture || device.DataFlow == DataFlow.All,
                    };

                    deviceList.Add(deviceData);
                }
            }
            catch { }

            try
            {
                defaultRecord = deviceEnum.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Console);
            }
            catch { }

            try
            {
                defaultPlayback = deviceEnum.GetDefaultAudioEndpoint(DataFlow.Render, Role.Console);
            }
            catch { }

            return deviceList;
        }
        
        /// <summary>
        /// Turns the request's source list into native VideoSource entries. It does nothing when
        /// either options object is null or no sources are given.
        /// </summary>
        public static void ApplyVideoSources(ODKv2API.BaseVideoOptions videoOptions, ref StreamParams outStreamParams)
        {
            if (videoOptions == null || outStreamParams.VideoOptions == null)
                return;

            if ((videoOptions.sources?.Length ?? 0) == 0)
                return;

            var width = outStreamParams.VideoOptions.width;
            var height = outStreamParams.VideoOptions.height;
            // When the built output size is set and differs from the request, both dimensions are
            // copied back into the request so each source is created at the output size. A zero
            // dimension is copied too, for example output 1920x0 against a 1280x720 request gives
            // 1920x0.
            if ((width != 0 && width != videoOptions.width) ||
                (height != 0 && height != videoOptions.height))
            {
                videoOptions.width = (int)width;
                videoOptions.height = (int)height;
            }

            var videoSources = new List<VideoSource>();
            foreach (var source in videoOptions.sources)
            {
                videoSources.Add(ObsSources.Create(videoOptions, source));
            }
            outStreamParams.VideoOptions.sources = videoSources.ToArray();
        }

        /// <summary>
        /// For a game flagged to run OOPO with fullscreen optimization disabled, it turns WGC
        /// window capture off on the video options. Errors are logged and swallowed.
        /// </summary>
        public static void AdjustOOPOSetting(StreamParams streamParams, GameInfo gameInfo)
        {
            try
            {
                if (gameInfo == null || !gameInfo.RunAsOOPO || !gameInfo.isFullScreenOptimizationDisabled)
                    return;

                if (streamParams.VideoOptions == null)
                    return;

                var videoOptions = streamParams.VideoOptions;
                if (!videoOptions.OOPOWindowCapture.DisableWGCWindowCapture)
                {
                    videoOptions.OOPOWindowCapture.DisableWGCWindowCapture = true;
                    _logger.LogWarning("Adjust OOPO disable WGC window capture!");
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Adjust OOPO setting error", ex);
            }
        }

        /// <summary>
        /// Fills ExtraVideoParams for replay from the video options. It does nothing when the
        /// target is null, and it replaces CustomParameters instead of merging into it.
        /// </summary>
        public static void ApplyReplayVideoCustomParameters(ODKv2API.BaseVideoOptions videoParams, ref ExtraVideoParams videoEncoderExtraParameters)
        {
            if(videoEncoderExtraParameters == null)
            {
                return;
            }

            JObject jObject = JObject.FromObject(videoParams?.custom_parameters ?? new { });
            // The replay path uses the key disable_replay_auto_shutdown_on_game_exit, which
            // differs from the key in ApplyVideoCustomParameters.
            if(videoParams.disable_auto_shutdown_on_game_exit){
                jObject["disable_replay_auto_shutdown_on_game_exit"] = true;
            }
            videoEncoderExtraParameters.CustomParameters = jObject;

            // Color space and format are stored as their enum names and left unchanged when not
            // requested.
            if(videoParams.color_space != null)
            {
                videoEncoderExtraParameters.ColorSpace = videoParams.color_space.Value.ToString();
            }

            if(videoParams.color_format != null)
            {
                videoEncoderExtraParameters.ColorFormat = videoParams.color_format.Value.ToString();
            }

            // A missing fragmented_video_file means false.
            videoEncoderExtraParameters.FragmentedVideoFile = videoParams.fragmented_video_file != null ? videoParams.fragmented_video_file : false;
        }

        /// <summary>
        /// Fills ExtraVideoParams for streaming the same way the replay version does, but reads
        /// from odkStreamParams.video and uses the disable_auto_shutdown_on_game_exit key. It does
        /// nothing when either argument is null.
        /// </summary>
        public static void ApplyVideoCustomParameters(ODKv2API.StreamParams odkStreamParams, ref ExtraVideoParams videoEncoderExtraParameters)
        {
            if (odkStreamParams == null || videoEncoderExtraParameters == null)
            {
                return;
            }

            var jObject = JObject.FromObject(odkStreamParams?.video.custom_parameters ?? new { });
            var DisableAutoShutdownOnGameExitStr = "disable_auto_shutdown_on_game_exit";
            if (odkStreamParams.video.disable_auto_shutdown_on_game_exit)
            {
                // Writing through the IDictionary view sets or overwrites the key on the same
                // JObject, so any value from custom_parameters under that key is replaced with
                // true.
                IDictionary<string, JToken> dictionary = jObject;
                dictionary[DisableAutoShutdownOnGameExitStr] = true;
            }
            videoEncoderExtraParameters.CustomParameters = jObject;

            if(odkStreamParams.video.color_space != null)
            {
                videoEncoderExtraParameters.ColorSpace = odkStreamParams.video.color_space.Value.ToString();
            }

            if(odkStreamParams.video.color_format != null)
            {
                videoEncoderExtraParameters.ColorFormat = odkStreamParams.video.color_format.Value.ToString();
            }

            // Like the replay path, a missing fragmented_video_file means false.
            videoEncoderExtraParameters.FragmentedVideoFile = odkStreamParams.video.fragmented_video_file != null ? odkStreamParams.video.fragmented_video_file : false;
        }
    }
}
