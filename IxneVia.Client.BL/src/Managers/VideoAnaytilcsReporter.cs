/*
 * Batches video capture errors per process and sends them as analytics, and computes the frame
 * size used for recording. ReportError stamps each report with its process id. If a report for
 * that process is still pending, only the new apps are appended to it. Otherwise the report is
 * queued and a flush is scheduled 2 seconds later; the flush takes and clears all pending reports
 * and sends each one about 8 seconds after that. The pending list is shared static state guarded
 * by one lock. VideoFrameSizeAjuster turns a requested resolution into a width and height, using
 * one of three methods whose default comes from the command line. VideoSettingConvertors maps
 * setting enums onto the adjuster's enums.
 */
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.CommonUtils.Logging;
using ODKv2API;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;

namespace IxneVia.Client.BL.Managers
{
    public static class VideoAnaytilcsReporter
    {
        /// <summary>
        /// Mutable report. ReportError overwrites ProcessId, and Apps is a comma-separated list
        /// that merging grows.
        /// </summary>
        public sealed class VideoErrorInfo
        {
            public string Apps { get; set; }
            public eStreamType StreamType { get; set; }
            public RecordErrorTiming ErrorTimingState { get; set; }
            public DateTime StartTime { get; set; }
            public GameInfo GameInfo { get; set; }
            public string Error { get; set; }
            public string SubError { get; set; }
            public int ProcessId { get; set; }
        }

        public static void ReportError(int processId, VideoErrorInfo info)
        {
            // No report is queued without a live session or while the app is shutting down.
            if (LoginSession.Instance == null || LoginSession.Instance.IsIxneviaShuttingDown)
                return;

            // With no injected process (id 0), GAME_QUIT errors are dropped. The comparison is
            // case-sensitive, and a null Error is never dropped here.
            if (LoginSession.Instance.OverlayService.Model.CurrentInjectedProcessId == 0)
            {
                if (info.Error?.Equals("GAME_QUIT", StringComparison.InvariantCulture) ?? false)
                {
                    // this is a special case - ignore unless we are in game
                    return;
                }
            }

            info.ProcessId = processId;

            // A merge keeps the pending report's fields and only appends the new Apps, so pending
            // a plus new b gives a,b. The new Error and StreamType are discarded.
            if (MergeReport(processId, info))
                return;

            lock (_sync)
            {
                _pendingReoprts.Add(info);
            }

            // Every queued report schedules its own flush. Because a flush takes all pending
            // reports, a later timer can find the list empty. Any exception from the flush is
            // swallowed.
            System.Threading.Tasks.Task.Delay(kPendingReportTimeout)
                .ContinueWith(t =>
                {
                    try
                    {
                        ReportPendingErrors();
                    }
                    catch { }
                });
        }

        private static bool MergeReport(int processId, VideoErrorInfo info)
        {
            try
            {
                lock (_sync)
                {
                    if (_pendingReoprts.Count == 0)
                        return false;
                    // Merging only works while the earlier report is still pending, roughly the 2
                    // seconds before a flush clears the list. The first report with the same
                    // process id takes the new apps.
                    var item = _pendingReoprts.FirstOrDefault(x => x.ProcessId == processId);
                    if (item == null)
                        return false;

                    // A null Apps on the new report appends a bare comma, as in a, and the empty
                    // entry is skipped when the report is sent.
                    item.Apps += "," + info.Apps;

                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarningEx("Merge video error report error", ex);
                return false;
            }
        }

        private static void ReportPendingErrors()
        {
            if (LoginSession.Instance == null || LoginSession.Instance.IsIxneviaShuttingDown)
                return;

            List<VideoErrorInfo> toReport = new List<VideoErrorInfo>();

            lock (_sync)
            {
                // Snapshot and clear happen under one lock, so reports that arrive after this
                // point start a new batch instead of joining this one.
                toReport = _pendingReoprts.ToList();
                _pendingReoprts.Clear();
            }

            // Sending waits a further 8 seconds, so a report goes out about 10 seconds after it
            // was first queued.
            System.Threading.Tasks.Task.Delay(kSendReportDelay)
                .ContinueWith(t =>
                {
                    try
                    {
                        // The single-argument call resolves to the private overload below. That
                        // overload catches its own exceptions, so one bad report does not stop the
                        // rest.
                        toReport.ForEach(x => ReportError(x));
                    }
                    catch { }
                });
        }

        private static void ReportError(VideoErrorInfo report)
        {
            try
            {
                _logger.LogError($"report streaming_error_captured '{report.StreamType}': '{report.Error}'");

                // A null Apps gives no apps and an empty channel list.
                string[] apps = report.Apps?.Split(',');
                string channels = string.Empty;
                foreach (var app in apps ?? new string[0])
                {
                    // Empty entries, such as the trailing one in a, are skipped.
                    if (string.IsNullOrEmpty(app ?? app.Trim()))
                        continue;
                    // Only apps with a non-empty channel contribute: with apps a,b where only a
                    // has channel c1, channels is c1.
                    var channel = LoginSession.Instance.NewSettingManager.GetExtensionChannel(app);
                    if (!string.IsNullOrEmpty(channel))
                    {
                        if (string.IsNullOrEmpty(channels))
                            channels = channel;
                        else
                            channels += "," + channel;
                    }
                }

                DateTime beginTime = report.StartTime;
                // A StartTime left at DateTime.MinValue means unknown and reports a length of 0.
                // Otherwise the length is the whole seconds elapsed until now.
                int sessionLength = report.StartTime == DateTime.MinValue ? 0 : (int)(DateTime.Now - beginTime).TotalSeconds;

                var recorderApi = MediaManager.Recorder;
                MediaManager.VideoCaptureOptions options;
                string error;
                // Reads the current capture options to report the encoder name as its integer
                // value.
                options = recorderApi.CreateCaptureVideoOptions(out error);

                int encoder = (int)options.encoderConfig.Name;

                // The summary counter replaces a null error or sub_error with an empty string,
                // while the detailed counter below sends them as they are.
                LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(
                    IxneVia.Client.CommonUtils.IxneviaAPI.Enums.eIxneviaAnalytics.RECORD_ERROR, 1,
                    new Dictionary<string, string>
                        {
                            {"apps", report.Apps},
                            {"app_channels", channels},
                            {"type", report.StreamType.ToString()},
                            {"error", report.Error ?? "" },
                            {"sub_error", report.SubError ?? "" },
                            {"encoder", encoder.ToString() },
                            { "error_timing", ((int)report.ErrorTimingState).ToString() },
                            { "session_length", sessionLength.ToString() },
                        }, report.GameInfo);
                LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(
                    IxneVia.Client.CommonUtils.IxneviaAPI.Enums.eIxneviaAnalytics.VIDEO_ERROR_DETAILED, 1,
                    new Dictionary<string, string>
                        {
                            {"ErrorMessage", report.Error },
                            {"SubErrorMessage", report.SubError },
                            {"StreamType", report.StreamType.ToString()},
                        }, report.GameInfo);
            }
            catch (Exception ex)
            {
                // Any failure in channel lookup, option reading or sending is logged as a warning,
                // and that report is dropped.
                _logger.LogWarningEx("Fail to report capture error", ex);
            }
        }

        private static readonly ILogger _logger = LogHelper.GetLogger();
        private const int kPendingReportTimeout = 2000;//2 sec
        private const int kSendReportDelay = 8000;//8 sec

        /// <summary>
        /// Guards _pendingReoprts. Every read or change of the list takes this lock.
        /// </summary>
        private static object _sync = new object();
        private static List<VideoErrorInfo> _pendingReoprts = new List<VideoErrorInfo>();
    }

    /// <summary>
    /// Maps nullable setting enums onto the adjuster's enums. Null or an unmapped value gives null,
    /// which GetVideoResolution replaces with kDefaultMethod for the method, while each calculation
    /// picks its own default source.
    /// </summary>
    public sealed class VideoSettingConvertors
    {
        public static VideoFrameSizeAjuster.AjusmentMethod? ConvertFrameSizeAjusmentMethod(eVideoFrameSizeCalcMethod? method)
        {
            if (method == null)
                return null;
            switch (method)
            {
                case eVideoFrameSizeCalcMethod.IxneviaOriginMethod: return VideoFrameSizeAjuster.AjusmentMethod.IxneviaOriginMethod;
                case eVideoFrameSizeCalcMethod.ExactOrKeepRatio: return VideoFrameSizeAjuster.AjusmentMethod.ExactOrKeepRatio;
                case eVideoFrameSizeCalcMethod.ExactOrClosestResolution: return VideoFrameSizeAjuster.AjusmentMethod.ExactOrClosestResolution;
                default:
                    return null;
            }
        }

        public static VideoFrameSizeAjuster.FrameSource? ConvertFrameSource(eVideoBaseFrameSizeSource? source)
        {
            if (source == null)
                return null;
            switch (source)
            {
                case eVideoBaseFrameSizeSource.VBFSS_SETTING: return VideoFrameSizeAjuster.FrameSource.Setting;
                case eVideoBaseFrameSizeSource.VBFSS_AUTO: return VideoFrameSizeAjuster.FrameSource.Auto;
                default:
                    return null;
            }
        }
    }

    public class VideoFrameSizeAjuster
    {
        /// <summary>
        /// The static constructor casts the command-line integer directly to this enum, so only 0,
        /// 1 and 2 select a calculation. Any other number makes GetVideoResolution throw
        /// NotImplementedException.
        /// </summary>
        public enum AjusmentMethod: int
        {
            IxneviaOriginMethod = 0,
            ExactOrKeepRatio = 1,
            ExactOrClosestResolution = 2,
        }
        public enum FrameSource: int
        {
            Auto = 0,
            Setting = 1,
        }
        // Maximum frame width for a single frame in bitmap format
        private const int kMaxRecordingResolutionSize = 4096;

        private static readonly ILogger _logger = LogHelper.GetLogger();

        /// <summary>
        /// Runs once per process. A missing value, or any exception while reading the command line,
        /// falls back to IxneviaOriginMethod.
        /// </summary>
        static VideoFrameSizeAjuster()
        {
            try
            {
                var method = OWCommandLine.IxneviaCommandLine.ForCurrentProcess.RecordingFrameSizeMethod;
                if (method != null)
                    kDefaultMethod = (AjusmentMethod)method.Value;
                else
                    kDefaultMethod = AjusmentMethod.IxneviaOriginMethod;
            }
            catch
            {
                kDefaultMethod = AjusmentMethod.IxneviaOriginMethod;
            }
            _logger?.LogInfo($"Video frame size method: " + kDefaultMethod);
        }
        public static readonly AjusmentMethod kDefaultMethod;


        /// <summary>
        /// An explicit frameSizeMethod overrides kDefaultMethod. The returned size is null when the
        /// computed width or height is not positive.
        /// </summary>
        public static MediaManager.VideoFrameSize GetVideoResolution(eRecordingResolution recordingResolution, FrameSource? frameSizeSource = null, AjusmentMethod? frameSizeMethod = null)
        {
            AjusmentMethod method = frameSizeMethod ?? kDefaultMethod;
            switch (method)
            {
                case AjusmentMethod.IxneviaOriginMethod: 
                    return GetFrameByOriginal(recordingResolution, frameSizeSource);
                case AjusmentMethod.ExactOrKeepRatio: 
                    return GetSelectedVideoResolutionExact(recordingResolution, frameSizeSource);
                case AjusmentMethod.ExactOrClosestResolution: 
                    return GetSelectedVideoResolutionClose(recordingResolution, frameSizeSource);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Scales the base size so its height equals the target and its width keeps the aspect
        /// ratio. The base comes from settings unless a source is given.
        /// </summary>
        private static MediaManager.VideoFrameSize GetFrameByOriginal(eRecordingResolution recordingResolution, FrameSource? frameSizeSource = null)
        {
            ResolutionManager resolutionManager = LoginSession.Instance.WindowsManagerBL.ResolutionManager;
            MediaManager.VideoFrameSize frameSize = null;

            GetFrameBaseSize(frameSizeSource ?? FrameSource.Setting, out var baseWidth, out var baseHeight);

            // Only the width is clamped and the height is left as is: 5120x1440 becomes 3440x1440,
            // and 7680x2160 becomes 4096x2160.
            if (FixValidateResolution(ref baseWidth, ref baseHeight))
            {
                _logger.LogWarning($"invalid resolution reduce to {baseWidth},{baseHeight}");
            }
            var stg = SettingsBL.StaticGeneral;
            double width, height;
            switch (recordingResolution)
            {
                case eRecordingResolution.ERR_SOURCE:
                    width = baseWidth;
                    height = baseHeight;
                    break;
                case eRecordingResolution.ERR_1080P:
                    // 1080p sets the height to 1080: a 1440 high source goes down to 1080, a 900
                    // high one goes up to 1080.
                    height = 1080;
                    var scaleFactor1 = height / baseHeight;
                    width = baseWidth * scaleFactor1;
                    break;
                case eRecordingResolution.ERR_720P:
                    // For example, a 2560x1440 base gives a scale of 0.5 and a size of 1280x720.
                    height = 720;
                    var scaleFactor2 = height / baseHeight;
                    width = baseWidth * scaleFactor2;
                    break;
                case eRecordingResolution.ERR_480P:
                    height = 480;
                    var scaleFactor3 = height / baseHeight;
                    width = baseWidth * scaleFactor3;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Enum.Parse throws when the stored encoder name matches no eEncoderName member, which
            // aborts the whole calculation.
            EncoderConfig.eEncoderName encoderName = (EncoderConfig.eEncoderName)Enum.Parse(typeof(EncoderConfig.eEncoderName), stg.VideoSettingsPage_SelectedEncoderName);
            // The int casts truncate: 1366x768 at 720p gives a width of 1280.625 and a frame of
            // 1280x720.
            if (width > 0 && height > 0)
            {
                frameSize = new MediaManager.VideoFrameSize()
                {
                    Width = (int)width,
                    Height = (int)height
                };
            }

            return frameSize;
        }

        /// <summary>
        /// Looks for a factor in the list that turns the base height exactly into the target
        /// height, and scales the width by the same factor. The base defaults to the game's logical
        /// size.
        /// </summary>
        private static MediaManager.VideoFrameSize GetSelectedVideoResolutionExact(eRecordingResolution recordingResolution, FrameSource? frameSizeSource = null)
        {
            MediaManager.VideoFrameSize frameSize = null;
            double[] scaleFactors = new double[] { 1, 1.25, 4 / 3.0, 1.5, 5 / 3.0, 1.75, 2, 2.25, 2.5, 2.75, 3 };

            GetFrameBaseSize(frameSizeSource ?? FrameSource.Auto, out var relevantWidth, out var relevantHeight);

            double resultWidth = relevantWidth;
            double resultHeight = relevantHeight;
            bool reCalcurlateSize = false;

            double targetHeight = 0;
            // The loop stops at the first match. For 2560x1440 at 1080p, factor 1 gives 1440, 1.25
            // gives 1152, and 4/3 gives 1080 with a width of 1920.
            for (int factorIndex = 0, scaleLength = scaleFactors.Length; factorIndex < scaleLength && !reCalcurlateSize; factorIndex++)
            {
                double roundWidth = Math.Round(relevantWidth / scaleFactors[factorIndex]);
                double roundHeight = Math.Round(relevantHeight / scaleFactors[factorIndex]);

                switch (recordingResolution)
                {
                    case eRecordingResolution.ERR_SOURCE:
                        // ERR_SOURCE keeps the base size and ends the loop on its first pass.
                        resultWidth = relevantWidth;
                        resultHeight = relevantHeight;
                        reCalcurlateSize = true;
                        break;
                    case eRecordingResolution.ERR_1080P:
                        targetHeight = 1080;
                        if (roundHeight == targetHeight)
                        {
                            resultHeight = roundHeight;
                            resultWidth = roundWidth;
                            reCalcurlateSize = true;
                        }
                        break;
                    case eRecordingResolution.ERR_720P:
                        targetHeight = 720;
                        if (roundHeight == targetHeight)
                        {
                            resultHeight = roundHeight;
                            resultWidth = roundWidth;
                            reCalcurlateSize = true;
                        }
                        break;
                    case eRecordingResolution.ERR_480P:
                        targetHeight = 480;
                        if (roundHeight == targetHeight)
                        {
                            resultHeight = roundHeight;
                            resultWidth = roundWidth;
                            reCalcurlateSize = true;
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // if target resolution wasn't found during calculation -
            // calculate now using scale ratio
            if (!reCalcurlateSize)
            {
                // When no factor matches exactly, the height becomes the target and the width
                // follows the aspect ratio, e.g. 1366x768 at 720p gives round(720 x 1.7786) =
                // 1281.
                resultHeight = targetHeight;
                resultWidth = Math.Round(targetHeight * (relevantWidth / relevantHeight));
            }
            // -=> limit maximum width
            if (resultWidth > kMaxRecordingResolutionSize)
            {
                var relevantAspectRatio = resultWidth / resultHeight;
                resultWidth = kMaxRecordingResolutionSize;
                resultHeight = Math.Round(resultWidth / relevantAspectRatio);
            }

            if (resultWidth > 0 && resultHeight > 0)
            {
                frameSize = new MediaManager.VideoFrameSize()
                {
                    Width = (int)resultWidth,
                    Height = (int)resultHeight
                };
            }

            return frameSize;
        }

        /// <summary>
        /// Works like the exact method but accepts the first factor whose rounded height is within
        /// 120 of 1080, or within 60 of 720 or 480, and keeps that factor's scaled width.
        /// </summary>
        static MediaManager.VideoFrameSize GetSelectedVideoResolutionClose(eRecordingResolution recordingResolution, FrameSource? frameSizeSource = null)
        {
            MediaManager.VideoFrameSize frameSize = null;
            double[] scaleFactors = new double[] { 1, 1.25, 4 / 3.0, 1.5, 5 / 3.0, 1.75, 2, 2.25, 2.5, 2.75, 3 };

            GetFrameBaseSize(frameSizeSource ?? FrameSource.Auto, out var relevantWidth, out var relevantHeight);

            double resultWidth = relevantWidth;
            double resultHeight = relevantHeight;

            int scaleLength = scaleFactors.Length;
            bool reCalcurlateSize = false;

            // For 2560x1440 at 1080p, factor 1 gives 1440, which is 360 off. Then 1.25 gives
            // 2048x1152, only 72 off, which is accepted.
            for (int factorIndex = 0; factorIndex < scaleLength && !reCalcurlateSize; factorIndex++)
            {
                double roundWidth = Math.Round(relevantWidth / scaleFactors[factorIndex]);
                double roundHeight = Math.Round(relevantHeight / scaleFactors[factorIndex]);

                switch (recordingResolution)
                {
                    case eRecordingResolution.ERR_SOURCE:
                        resultWidth = relevantWidth;
                        resultHeight = relevantHeight;
                        reCalcurlateSize = true;
                        break;
                    case eRecordingResolution.ERR_1080P:
                        if (Math.Abs(roundHeight - 1080) <= 120)
                        {
                            resultHeight = roundHeight;
                            resultWidth = roundWidth;
                            reCalcurlateSize = true;
                        }
                        break;
                    case eRecordingResolution.ERR_720P:
                        // 1366x768 at 720p is accepted at factor 1, only 48 off, so the source
                        // size is kept.
                        if (Math.Abs(roundHeight - 720) <= 60)
                        {
                            resultHeight = roundHeight;
                            resultWidth = roundWidth;
                            reCalcurlateSize = true;
                        }
                        break;
                    case eRecordingResolution.ERR_480P:
                        if (Math.Abs(roundHeight - 480) <= 60)
                        {
                            resultHeight = roundHeight;
                            resultWidth = roundWidth;
                            reCalcurlateSize = true;
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // -=> limit maximum width
            if (resultWidth > kMaxRecordingResolutionSize)
            {
                var relevantAspectRatio = resultWidth / resultHeight;
                resultWidth = kMaxRecordingResolutionSize;
                resultHeight = Math.Round(resultWidth / relevantAspectRatio);
            }

            if (resultWidth > 0 && resultHeight > 0)
            {
                frameSize = new MediaManager.VideoFrameSize()
                {
                    Width = (int)resultWidth,
                    Height = (int)resultHeight
                };
            }

            return frameSize;
        }

        /// <summary>
        /// Returns true whenever the width is at least 4096, even if the width then stays the same.
        /// A height of 1440 sets the width to 3440; any other height sets it to 4096.
        /// </summary>
        static bool FixValidateResolution(ref double relevantWidth, ref double relevantHeight)
        {
            const double minSinglePictureResolutionWidth = kMaxRecordingResolutionSize;
            
            if (relevantWidth < minSinglePictureResolutionWidth)
                return false;

            if(relevantHeight == 1440)
                relevantWidth = 3440;
            else
                relevantWidth = kMaxRecordingResolutionSize;

            return true;
        }

        /// <summary>
        /// Setting defers to the video settings. Any other source reads the game's logical size
        /// directly.
        /// </summary>
        static void GetFrameBaseSize(FrameSource frameSizeSource, out double width, out double height)
        {
            if (frameSizeSource == FrameSource.Setting)
            {
                GetFrameBaseSizeBySettings(out width, out height);
            }
            else
            {
                ResolutionManager resolutionManager = LoginSession.Instance.WindowsManagerBL.ResolutionManager;
                width = resolutionManager.GameLogicalWidth;
                height = resolutionManager.GameLogicalHeight;
            }
        }
        static void GetFrameBaseSizeBySettings(out double width, out double height)
        {
            ResolutionManager rm = LoginSession.Instance.WindowsManagerBL.ResolutionManager;
            // When recording the active game, the game's logical size is used. Otherwise the
            // primary screen's size is multiplied by PrimaryScreenDPI, so a width of 1536 times
            // 1.25 gives 1920.
            var videoSource = SettingsBL.StaticGeneral.VideoSettingsPage_RecordActiveGame;
            width = videoSource
              ? rm.GameLogicalWidth
              : rm.PrimaryScreenWidth * rm.PrimaryScreenDPI;
            height = videoSource
              ? rm.GameLogicalHeight
              : rm.PrimaryScreenHeight * rm.PrimaryScreenDPI;
        }
    }
}
