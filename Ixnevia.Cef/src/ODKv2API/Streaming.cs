using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ODKv2;
using Newtonsoft.Json.Linq;

namespace ODKv2API
{
    // What an app sends to start a recording, a stream or replays. The field names are the JSON
    // names the pages send.

    /// <summary>What every capture request holds: its audio, peripherals, quota and video.</summary>
    public abstract class BaseStreamParams
    {
        public StreamAudioOptions audio { get; set; }

        public StreamPeripheralsOptions peripherals { get; set; }

        public StreamQuotaParams quota { get; set; }

        /// <summary>The video part of the request, whatever its kind.</summary>
        public abstract BaseVideoOptions GetVideoOption();
    }

    /// <summary>A recording or stream request.</summary>
    public class StreamParams : BaseStreamParams
    {
        public BaseVideoOptions video { get; set; }

        public override BaseVideoOptions GetVideoOption()
        {
            return video;
        }
    }

    /// <summary>A request to keep replays: the capture is kept in a rolling buffer.</summary>
    public class ReplayStreamParams : BaseStreamParams
    {
        public ReplayVideoOptions video { get; set; }

        /// <summary>Refuse when a capture already runs, instead of joining it.</summary>
        public bool fail_if_running { get; set; }

        /// <summary>Save straight into the app's media folder, with no folder per session.</summary>
        public bool? ignore_session_folder { get; set; }

        public override BaseVideoOptions GetVideoOption()
        {
            return video;
        }
    }

    /// <summary>Turning replays on: the capture and the highlights to keep.</summary>
    public class ReplaysSettings
    {
        public ReplayStreamParams settings { get; set; }

        public ReplayHighlightsSetting highlights { get; set; }
    }

    public class ReplayHighlightsSetting
    {
        public bool enable { get; set; }

        /// <summary>The game events that make a highlight.</summary>
        public string[] requiredHighlights { get; set; }
    }

    public class StreamQuotaParams
    {
        /// <summary>The most the app's media folder may hold; 0 or less is no limit.</summary>
        public double max_quota_gb { get; set; }

        /// <summary>Folders under the media folder (relative to it) that the quota leaves alone.</summary>
        public string[] excluded_directories { get; set; }
    }

    public class StreamPeripheralsOptions
    {
        public eMouseCaptureMethod capture_mouse_cursor { get; set; }
    }

    public class StreamAudioOptions
    {
        public StreamAudioDeviceOptions game { get; set; }

        public StreamAudioDeviceOptions mic { get; set; }

        /// <summary>The volume of the default playback device, when game is not given.</summary>
        public int? game_volume { get; set; }

        /// <summary>The volume of the default recording device, when mic is not given.</summary>
        public int? mic_volume { get; set; }

        /// <summary>Each audio source on its own track.</summary>
        public bool separate_tracks { get; set; }
    }

    public class StreamAudioDeviceOptions
    {
        public bool enable { get; set; }

        public int volume { get; set; }

        public bool mono { get; set; }

        /// <summary>Null means the system's default device.</summary>
        public string device_id { get; set; }
    }

    public class BaseVideoOptions
    {
        public bool auto_calc_kbps { get; set; }

        /// <summary>0 means the maximum set on the client's settings page.</summary>
        public int max_kbps { get; set; }

        public int fps { get; set; }

        public int width { get; set; }

        public int height { get; set; }

        public double notify_dropped_frames_ratio { get; set; }

        public uint test_drop_frames_interval { get; set; }

        public bool keep_game_capture_on_lost_focus { get; set; }

        public bool disable_auto_shutdown_on_game_exit { get; set; }

        public bool? fragmented_video_file { get; set; }

        public eVideoColorSpec? color_space { get; set; }

        public eVideoColorFormat? color_format { get; set; }

        public object custom_parameters { get; set; }

        public StreamingVideoEncoderSettings encoder { get; set; }

        public CaptureDesktopOptions capture_desktop { get; set; }

        public GameWindowCaptureOptions game_window_capture { get; set; }

        /// <summary>Extra sources drawn into the video.</summary>
        public VideoSource[] sources { get; set; }
    }

    public class ReplayVideoOptions : BaseVideoOptions
    {
        /// <summary>How much of the past the replay buffer keeps, in milliseconds.</summary>
        public int buffer_length { get; set; }
    }

    public class CaptureDesktopOptions
    {
        public bool enable { get; set; }

        /// <summary>The index of the monitor; unset is the first.</summary>
        public int? monitor_id { get; set; }

        /// <summary>Capture the desktop even while a game is captured.</summary>
        public bool force_capture { get; set; }
    }

    /// <summary>Capture of the game's window; unset values follow the client's settings.</summary>
    public class GameWindowCaptureOptions
    {
        public bool? enable_when_available { get; set; }

        public bool? capture_ixnevia_windows { get; set; }
    }

    /// <summary>The encoder an app asks for, with its settings as the page sent them.</summary>
    public class StreamingVideoEncoderSettings
    {
        public eStreamEncoder name { get; set; }

        /// <summary>The encoder's settings; ParseConfig turns them into a StreamingVideoEncoderSettingsBase.</summary>
        public object config { get; set; }

        public object custom_paramters { get; set; }

        /// <summary>Reads config into its settings object; throws a JsonSerializationException on a bad field.</summary>
        public void ParseConfig()
        {
            if (config == null || config is StreamingVideoEncoderSettingsBase)
            {
                return;
            }

            config = JToken.FromObject(config).ToObject<StreamingVideoEncoderSettingsBase>();
        }
    }

    public class StreamingVideoEncoderSettingsBase
    {
        public int? keyframe_interval { get; set; }

        public string rate_control { get; set; }

        public string preset { get; set; }

        public eStreamEncoderProfile profile { get; set; }

        public object custom_parameters { get; set; }

        public string GetRateControl()
        {
            return rate_control;
        }

        public string GetPreset()
        {
            return preset;
        }
    }

    public enum eSourceType
    {
        App,
        WebCam,
    }

    /// <summary>Where an extra source is placed: the whole frame, or docked to an edge or corner.</summary>
    public enum eVideoSourceTransform
    {
        fullscreen,
        dock_top_left,
        dock_top_center,
        dock_top_right,
        dock_center_left,
        dock_center,
        dock_center_right,
        dock_bottom_left,
        dock_bottom_center,
        dock_bottom_right,
    }

    public class Odkv2Point
    {
        public double x { get; set; }

        public double y { get; set; }
    }

    /// <summary>An extra source drawn into the video (an app's page, a web cam, ...).</summary>
    public class VideoSource
    {
        /// <summary>An eSourceType name; an unknown one is taken as App.</summary>
        public string source_type { get; set; }

        public string name { get; set; }

        public string id { get; set; }

        /// <summary>The source's own settings, handed on to the capture engine.</summary>
        public object parameters { get; set; }

        public eVideoSourceTransform transform { get; set; }

        /// <summary>The offset from the docked position, in pixels.</summary>
        public Odkv2Point position { get; set; }

        /// <summary>The size as a part of the video's; unset is a quarter.</summary>
        public Odkv2Point size_scale { get; set; }

        /// <summary>A second file the source is also recorded to.</summary>
        public string secondary_file { get; set; }
    }

    /// <summary>The parameters of a web cam source.</summary>
    public class WebCamParam
    {
        /// <summary>"default" is the first video device.</summary>
        public string device_id { get; set; }
    }
}
