/*
 * Trims recorded videos through VideoFile, either as one start-end segment or as several segments
 * joined into one output. It also holds two helpers. One builds a unique output path under a
 * trimmed subfolder of the video captures folder, and the other builds a one-segment list in the
 * capture engine's segment type.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.UI.Framework.Tips;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.BL.Utils.Video;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Http;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Launcher.Ipc;
using OWServerCLIWrapper.Streaming;

namespace IxneVia.Client.BL.SocialAdapters.Common
{
    public static class VideoUtils
    {
        private static readonly ILogger _logger = LogHelper.GetLogger(enableNetLogging: false);
        /// <summary>
        /// Read once when the class is first used, so later changes to the setting are not seen.
        /// </summary>
        private static readonly string kVideosFolder = SettingsBL.StaticGeneral.Folders_VideoCapturesFolder;
        /// <summary>
        /// Filled with the name without its extension, a GUID and the extension; for example
        /// clip.mp4 becomes &lt;videos&gt;\trimmed\clip_&lt;guid&gt;.mp4.
        /// </summary>
        private static readonly string kOutputFileFormat = kVideosFolder + @"\trimmed\{0}_{1}{2}";
        /// <summary>
        /// 512 * 1024 = 524,288 bytes.
        /// </summary>
        private const int kMinTrimmedFileSizeBytes = 512 * 1024; // 512 KB

        /// <summary>
        /// Lossless trim with an empty output path, which leaves the choice of path to VideoFile;
        /// any exception is logged and gives null.
        /// </summary>
        public static async Task<FileInfo> TrimVideo(FileInfo videoFile, ODKv2API.VideoCompositionSegment trimParams)
        {
            try
            {
                var video = new VideoFile(videoFile);
                return await video.TrimVideo(trimParams.startTime, trimParams.endTime, lossless: true, outputfile: string.Empty);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to trim video", e);
                return null;
            }
        }

        /// <summary>
        /// Unlike the overload above, exceptions from VideoFile reach the caller.
        /// </summary>
        public static async Task<FileInfo> TrimVideo(FileInfo videoFile, string outputfile, bool lossless,
            ODKv2API.VideoCompositionSegment trimParams)
        {
            var video = new VideoFile(videoFile);
            return await video.TrimVideo(trimParams.startTime, trimParams.endTime, lossless: lossless, outputfile: outputfile);
        }

        public static async Task<FileInfo> TrimVideo(FileInfo videoFile, string outputfile, bool lossless,
            ODKv2API.VideoCompositionSegment[] trimParams, ProcessPriorityClass? processPriority = ProcessPriorityClass.BelowNormal)
        {
            // A single segment goes through the plain trim, so processPriority is not used on that
            // path.
            if (trimParams.Length == 1) // no composition
            {
                return await TrimVideo(videoFile, outputfile, lossless, trimParams[0]);
            }

            var video = new VideoFile(videoFile);
            // Each segment becomes a (start, end) tuple in the same order; for example segments
            // 0-5000 and 9000-12000 give (0,5000) and (9000,12000).
            var realTrims = Array.ConvertAll(trimParams,
                from => new Tuple<Int32, Int32>(from.startTime, from.endTime));
            return await video.TrimVideo(realTrims, outputfile, processPriority);
        }

        private static FileInfo GenerateOutputFile(FileInfo inputFile)
        {
            // The input's own extension is kept, and .mp4 is used only when it has none.
            var extension = @".mp4";
            if (!string.IsNullOrEmpty(inputFile.Extension))
                extension = inputFile.Extension;
            var fileName = string.Format(kOutputFileFormat, inputFile.Name.Substring(0, inputFile.Name.Length - extension.Length),
                Guid.NewGuid().ToString(), extension);
            var outputFile = new FileInfo(fileName);
            // Returns null when the trimmed folder cannot be created.
            return AssureFolderExists(outputFile) ? outputFile : null;
        }

        /// <summary>
        /// Creates the file's directory if needed and returns whether it exists afterwards; any
        /// exception is logged and gives false.
        /// </summary>
        private static bool AssureFolderExists(FileInfo filename)
        {
            try
            {
                if (!filename.Directory.Exists)
                    filename.Directory.Create();
                return filename.Directory.Exists;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx(string.Empty, e);
                return false;
            }
        }

        /// <summary>
        /// Wraps one segment with its times cast to UInt32 and only the file name, without its
        /// folder. In an unchecked context a negative time such as -1 wraps to 4294967295.
        /// </summary>
        private static sVideoCompositionSegment[] CreateFixedSegementsList(FileInfo videoFile, ODKv2API.VideoCompositionSegment trimParams)
        {
            var sVideoCompositionSegment = new sVideoCompositionSegment
            {
                StartTimeStampMS = (UInt32)trimParams.startTime,
                EndTimeStampMS = (UInt32)trimParams.endTime,
                InputFilename = videoFile.Name
            };

            return new[] { sVideoCompositionSegment };
        }
    }
}
