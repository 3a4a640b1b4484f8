using System;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.BL.Utils.Video;
using IxneVia.Client.CommonUtils.Logging;
using OWServerCLIWrapper;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// The client's own video recording of the game: one recording at a time through the overlay
    /// engine, with the video settings page's frame rate and bit rate, saved to the client's
    /// folder under the video captures folder.
    /// </summary>
    public class VideoRecorder
    {
        private const string kClientCapturesName = "Ixnevia";

        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        private readonly object m_Sync = new object();
        private int m_StreamId;
        private string m_FilePath;

        public bool IsRecording
        {
            get { lock (m_Sync) { return m_StreamId != 0; } }
        }

        /// <summary>A recording runs (the video recorder app's capture is on).</summary>
        public bool IsRecorderEngaged => IsRecording;

        /// <summary>A capture's file name (without extension): the title and the time, made safe for a file name.</summary>
        public string GenerateVideoFileName(string i_Title)
        {
            return CaptureHelper.GenerateVideoFileName(i_Title);
        }

        /// <summary>The video options a recording starts with: the video settings page's frame rate and bit rate, x264.</summary>
        public MediaManager.VideoCaptureOptions CreateCaptureVideoOptions(out string error)
        {
            error = null;
            return new MediaManager.VideoCaptureOptions
            {
                fps = (uint)SettingsBL.StaticGeneral.VideoSettingsPage_SelectedVideoFrameRate.Value,
                maxKbps = (uint)SettingsBL.StaticGeneral.VideoSettingsPage_MaxVideoKbps.Value,
                compatibilityMode = SettingsBL.StaticGeneral.VideoSettingsPage_CompatibilityMode.Value,
                captureMouse = eMouseCaptureMethod.All,
                desktopCaptureOptions = new StreamingDesktopCaptureOptions { state = eDesktopCaptureMethod.DESKTOP_CAPTURE_AUTO },
                encoderConfig = new EncoderConfigX264(LoginSession.Instance.OverlayService.Streaming.GetDefaultEncoderId())
            };
        }

        /// <summary>
        /// Stops the recording when one runs, else starts one of the game being played. The
        /// result gets whether it worked and the recording's file (or the reason it failed).
        /// </summary>
        public void ToggleVideoRecording(Action<bool, object> i_Result)
        {
            OverlayService overlay = LoginSession.Instance.OverlayService;
            lock (m_Sync)
            {
                if (m_StreamId != 0)
                {
                    bool stopped = overlay.StopRecorder(m_StreamId);
                    s_Logger.LogInfo("Video recording stopped: " + m_FilePath);
                    m_StreamId = 0;
                    i_Result?.Invoke(stopped, m_FilePath);
                    return;
                }

                string title = LoginSession.Instance.GamesManager?.GetCurrentlyPlayedGameName();
                if (!CaptureHelper.CreateCapturePathAndFileName(string.IsNullOrEmpty(title) ? "Desktop" : title, kClientCapturesName, out string filePath))
                {
                    i_Result?.Invoke(false, "Failed to create output directory");
                    return;
                }

                var video = CreateCaptureVideoOptions(out _);
                var audio = new StreamingAudioOptions { GameVolume = 100, MicrophoneVolume = -1 };

                int streamId = 0;
                if (!overlay.StartRecording(video, audio, filePath, ref streamId))
                {
                    i_Result?.Invoke(false, "Failed to start recording");
                    return;
                }

                s_Logger.LogInfo("Video recording started: " + filePath);
                m_StreamId = streamId;
                m_FilePath = filePath;
                i_Result?.Invoke(true, filePath);
            }
        }
    }
}
