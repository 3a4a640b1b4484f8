/*
 * Builds full output paths for .mp4 captures. The folder comes from the app name's extension
 * videos folder plus an optional subfolder and is created on disk. The file name is the title
 * followed by a timestamp down to milliseconds. The two-argument overload passes no subfolder.
 */
using System;
using System.IO;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.Utils.Video
{
    public static class CaptureHelper
    {
        private static readonly ILogger _logger = LogHelper.GetLogger(false);

        /// <summary>
        /// Month-day-year, an underscore, then 24-hour time down to milliseconds, using hyphens so
        /// that no colon ends up in a file name.
        /// </summary>
        private const string kSessionTimeFormat = "MM-dd-yyyy_H-mm-ss-fff";
        
        public static bool CreateCapturePathAndFileName(string title, string appName, out string outFullPath)
        {
            return CreateCapturePathAndFileName(title, appName, null, out outFullPath);
        }
        /// <summary>
        /// Returns false when the folder cannot be created, and outFullPath then holds the folder
        /// path rather than a file path. An existing folder is not an error for
        /// Directory.CreateDirectory.
        /// </summary>
        public static bool CreateCapturePathAndFileName(string title, string appName, string subFolder, out string outFullPath)
        {
            outFullPath = CreateMediaFolderPath(appName, subFolder);

            try
            {
                Directory.CreateDirectory(outFullPath);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to create output directory: " + outFullPath, ex);
                return false;
            }

            var filename = GenerateVideoFileName(title) + ".mp4";

            outFullPath = Path.Combine(outFullPath, filename);
            return true;
        }

        private static string CreateMediaFolderPath(string appName, string subFolder)
        {
            var mediaFolderPath = appName.GetExtensionVideosFolder();

            // Null becomes empty because Path.Combine rejects null, and the empty subfolder makes
            // it return the media folder itself.
            if (string.IsNullOrEmpty(subFolder))
            {
                subFolder = string.Empty;
            }

            var mediaSubFolderPath = Path.Combine(mediaFolderPath, subFolder);
            _logger.LogInfo("media sub folder: " + mediaSubFolderPath);

            return mediaSubFolderPath;
        }

        /// <summary>
        /// Returns the timestamped name, passed through FilesHelper.SafeFileName, without an
        /// extension; the caller appends .mp4.
        /// </summary>
        public static string GenerateVideoFileName(string name)
        {
            string full;
            do
            {
                full = name + " " + DateTime.Now.ToString(kSessionTimeFormat);
            }
            while (File.Exists(full));

            return Path.GetFileNameWithoutExtension(FilesHelper.SafeFileName(full) + Path.GetExtension(full));
        }
    }
}
