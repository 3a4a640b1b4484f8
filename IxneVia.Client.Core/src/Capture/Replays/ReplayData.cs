/*
 * Holds one replay file's path, id and controller, and at construction derives a slash-separated,
 * segment-encoded relative path that feeds both custom-scheme URLs. The timing, thumbnail and
 * secondary-file values are filled in after construction. File-URI forms of the paths fall back to
 * the raw string when they cannot be parsed, and JSON output swaps the FileInfo list for file and
 * URL pairs.
 */
using Newtonsoft.Json;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.CommonUtils.Helper;
using IxneVia.Client.CommonUtils.SharedFramework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IxneVia.Client.Core.Capture.Replays
{
    /// <summary>
    /// Describes one replay file. URLs are built relative to the video captures root folder.
    /// </summary>
    public class ReplayData
    {
        public const string kReplayUrlPrefix = "ixnevia://media/replays/";
        private readonly Controller _controller;

        internal ReplayData(string filePath, string replayId, Controller controller)
        {
            Path = filePath;
            ReplayId = replayId;
            _controller = controller;
            // init reads Path, so it must run after Path is assigned; Path has a private setter
            // and is only set here, so PathAsUrl stays in step with it.
            init();
        }

        private void init()
        {
            PathAsUrl = PathToUrl(Path);
        }

        private static string PathToUrl(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            // Assumes the path lies under the captures folder. A shorter path throws here.
            var tmp = path.Substring(SettingsBL.StaticGeneral.Folders_VideoCapturesFolder.Value.Length);
            // Cutting off the root usually leaves one leading separator, which is dropped so the
            // URL does not start with an empty segment.
            if ((tmp.StartsWith("/")) || (tmp.StartsWith("\\")))
            {
                tmp = tmp.Substring(1);
            }

            string url = string.Empty;
            // Splits only on backslashes. Each segment is URL-encoded on its own, so reserved
            // characters in names survive while the separators stay as '/'.
            foreach (string fragment in tmp.Split('\\'))
            {
                // A '/' goes in only once url holds text, so no separator leads the result; for
                // example "Game\clip.mp4" becomes "Game/clip.mp4" when neither segment needs
                // encoding.
                if (!string.IsNullOrEmpty(url))
                {
                    url += "/";
                }

                url += HttpUtility.UrlEncode(fragment); // variable parameter to handle # and %%%, etc
            }

            return url;
        }

        public string ReplayId { get; private set; }

        public string PathAsUrl { get; private set; }

        public string Path { get; private set; }

        public Controller Controller => _controller;

        public string Url => kReplayUrlPrefix + PathAsUrl;

        public string ThumbnailUrl => "ixnevia://media/thumbnails/" + PathAsUrl;

        public string ThumbnailPath { get; internal set; }

        public string EncodedPath
        {
            get
            {
                try
                {
                    // An absolute path gives a file URI; a relative path, or null, makes the Uri
                    // constructor throw, and the raw value is returned instead.
                    return new Uri(Path).ToString();
                }
                catch
                {
                    return Path;
                }
            }
        }

        public string EncodedThumbnailPath
        {
            get
            {
                try
                {
                    // ThumbnailPath stays null until it is set internally, and then this returns
                    // null.
                    return new Uri(ThumbnailPath).ToString();
                }
                catch
                {
                    return ThumbnailPath;
                }
            }
        }

        public long VideoStartTime { get; internal set; }

        public int FutureDuration { get; internal set; }

        public ulong FileDuration { get; internal set; }

        public bool HasSecondaryFile { get; set; } = false;

        public string MetadataJson { get; set; }
        
        [JsonIgnore]
        public List<FileInfo> ExtendedSourceVideos { get; set; }

        [JsonProperty("")]
        public object[] ExtendedSourceVideosUrls
        {
            get
            {
                // A null list gives null, while an empty list gives an empty array.
                if (ExtendedSourceVideos == null) return null;
                object[] res;
                try
                {
                    // Any URI failure turns the whole array into null rather than leaving out the
                    // single bad entry.
                    res = ExtendedSourceVideos.Select(x => new
                        {
                            file = new Uri(x.FullName).ToString(),
                            url = kReplayUrlPrefix + PathToUrl(x.FullName)
                        }).ToArray();
                }
                catch
                {
                    res = null;
                }
                    
             

                return res;
            }
        }
    }
}
