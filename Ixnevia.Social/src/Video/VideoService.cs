using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Ixnevia.Video
{
    /// <summary>
    /// A part of a video, in milliseconds from its start.
    /// </summary>
    public class VideoCompositionSegment
    {
        public int startTime { get; set; }
        public int endTime { get; set; }
    }

    public interface IVideoService
    {
        Task<FileInfo> TrimVideo(FileInfo video, VideoCompositionSegment segment);

        VideoFile CreateVideoFile(FileInfo video);

        string GetObsDirPath();
    }

    /// <summary>
    /// Hands the video service to the share handlers that are given none, and the upload service
    /// to the apps' video uploads.
    /// </summary>
    public class VideoServiceProvider
    {
        public static VideoServiceProvider Instance { get; } = new VideoServiceProvider();

        public IVideoService Service { get; set; } = new VideoService();

        public UploadService UploadService { get; } = new UploadService();
    }

    public class VideoInfo
    {
        public TimeSpan Length { get; set; }
        public string CodecName { get; set; }
        public int ResolutionWidth { get; set; }
        public int ResolutionHeight { get; set; }
    }

    /// <summary>
    /// A video file on disk, probed and cut with the ffprobe and ffmpeg programs (found beside the
    /// client or on the PATH).
    /// </summary>
    public class VideoFile
    {
        public VideoFile(FileInfo file)
        {
            File = file ?? throw new ArgumentNullException(nameof(file));
        }

        public FileInfo File { get; }

        public VideoInfo Information { get; private set; }

        public async Task<VideoInfo> GenerateVideoInfo()
        {
            string json = await RunTool("ffprobe", "-v error -select_streams v:0 -show_entries stream=codec_name,width,height:format=duration -of json " + Quote(File.FullName));
            var root = JObject.Parse(json);
            var stream = root["streams"]?.First;
            double seconds;
            double.TryParse((string)root["format"]?["duration"], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds);
            Information = new VideoInfo
            {
                Length = TimeSpan.FromSeconds(seconds),
                CodecName = (string)stream?["codec_name"],
                ResolutionWidth = (int?)stream?["width"] ?? 0,
                ResolutionHeight = (int?)stream?["height"] ?? 0
            };
            return Information;
        }

        /// <summary>
        /// Writes [startMs, endMs] to outputfile (an empty name makes one beside the source); a
        /// lossless trim copies the streams instead of re-encoding them.
        /// </summary>
        public async Task<FileInfo> TrimVideo(int startMs, int endMs, bool lossless, string outputfile)
        {
            var output = string.IsNullOrEmpty(outputfile) ? NewFileBeside("trimmed") : new FileInfo(outputfile);
            string args = string.Format(CultureInfo.InvariantCulture, "-y -ss {0:0.###} -to {1:0.###} -i {2} {3} {4}",
                startMs / 1000.0, endMs / 1000.0, Quote(File.FullName), lossless ? "-c copy" : string.Empty, Quote(output.FullName));
            await RunTool("ffmpeg", args);
            output.Refresh();
            return output.Exists ? output : null;
        }

        public async Task<FileInfo> CopyWithNewResolution(int height)
        {
            var output = NewFileBeside(height + "p");
            await RunTool("ffmpeg", string.Format(CultureInfo.InvariantCulture, "-y -i {0} -vf scale=-2:{1} {2}", Quote(File.FullName), height, Quote(output.FullName)));
            output.Refresh();
            return output.Exists ? output : null;
        }

        private FileInfo NewFileBeside(string suffix)
        {
            string name = Path.GetFileNameWithoutExtension(File.Name) + "_" + suffix + "_" + Guid.NewGuid().ToString("N") + File.Extension;
            return new FileInfo(Path.Combine(File.DirectoryName ?? string.Empty, name));
        }

        private static string Quote(string path)
        {
            return "\"" + path + "\"";
        }

        private static Task<string> RunTool(string tool, string arguments)
        {
            return Task.Run(() =>
            {
                string beside = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, tool + ".exe");
                var info = new ProcessStartInfo(System.IO.File.Exists(beside) ? beside : tool, arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                using (var process = Process.Start(info))
                {
                    var error = process.StandardError.ReadToEndAsync();
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new InvalidOperationException(tool + " failed: " + error.Result);
                    }
                    return output;
                }
            });
        }
    }

    /// <summary>
    /// The video service the share handlers use: trims and probes through VideoFile.
    /// </summary>
    public class VideoService : IVideoService
    {
        public async Task<FileInfo> TrimVideo(FileInfo video, VideoCompositionSegment segment)
        {
            try
            {
                return await new VideoFile(video).TrimVideo(segment.startTime, segment.endTime, true, string.Empty);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public VideoFile CreateVideoFile(FileInfo video)
        {
            return video == null ? null : new VideoFile(video);
        }

        public string GetObsDirPath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "obs");
        }
    }
}
