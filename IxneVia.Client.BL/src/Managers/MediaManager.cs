using System.Threading;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.CommonUtils.Features;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// The recorder's shared capture settings. Holds only what its callers read: whether a
    /// recording includes the client's own windows (eRecordIxneviaWindowsOptions, NoWindows by default),
    /// and the installed media player's version.
    /// </summary>
    public partial class MediaManager
    {
        public static eRecordIxneviaWindowsOptions RecordIxneviaWindows { get; set; }

        /// <summary>Tells the capture engine to keep the client's windows in the picture.</summary>
        public static bool ShouldRecordIxneviaWindows
        {
            get { return RecordIxneviaWindows != eRecordIxneviaWindowsOptions.NoWindows; }
        }

        /// <summary>
        /// Turns off capturing the game's own window for games whose overlay runs out of process;
        /// set from the remote configuration or the command line's feature switches.
        /// </summary>
        private static readonly Feature s_DisableOOPOWindowCapture = new Feature("disable-oopo-window-capture");

        /// <summary>Whether game-window capture is off for out-of-process overlay games, where an app's options do not say.</summary>
        public static bool IsOOPOWindowCaptureDisabled()
        {
            return s_DisableOOPOWindowCapture;
        }

        /// <summary>A recording's frame size in pixels.</summary>
        public class VideoFrameSize
        {
            public int Width { get; set; }
            public int Height { get; set; }
        }

        /// <summary>The video part of a recording request as the recorder builds it.</summary>
        public class VideoCaptureOptions : OverlayAdapters.StreamingVideoOptions
        {
        }

        /// <summary>The client's own video recorder.</summary>
        public static VideoRecorder Recorder { get; } = new VideoRecorder();

        public VideoRecorder RecorderObj => Recorder;

        /// <summary>Takes the client's screenshots of the game.</summary>
        public ScreenshotCapturer ScreenshotCapturerObj { get; } = new ScreenshotCapturer();

        /// <summary>Stops the client's video recording when one runs, else starts one (see VideoRecorder).</summary>
        public void ToggleVideoRecording(System.Action<bool, object> i_Result)
        {
            Recorder.ToggleVideoRecording(i_Result);
        }

        /// <summary>The major version of the installed Windows Media Player (its wmp.dll); 0 when there is none.</summary>
        public int MediaPlayerVersion
        {
            get
            {
                string wmp = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.System), "wmp.dll");
                return System.IO.File.Exists(wmp) ? System.Diagnostics.FileVersionInfo.GetVersionInfo(wmp).FileMajorPart : 0;
            }
        }

        private int m_TemporaryVideoThumbnails;

        /// <summary>Numbers a video's temporary thumbnail file (TempVideoThumbnail_{n}.bmp): a new number each read, so videos don't share one file.</summary>
        public int CurrentTemporaryVideoThumbnail
        {
            get { return Interlocked.Increment(ref m_TemporaryVideoThumbnails); }
        }
    }
}
