/*
 * Resolves replay media URLs to local files. GetReplaySrouceFilePath accepts only URLs containing
 * the replay prefix and passes them to AttemptToGetResourceFromFile. That method rebuilds the
 * relative path from the URL and lets the media URL handler answer screenshot URLs first.
 * Otherwise it looks the path up under the video captures folder and then the screen captures
 * folder, with CombineWithinFolder refusing any path that leaves its folder.
 */
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.CommonUtils.Helper;
using System;
using System.Linq;

namespace IxneVia.Client.Core.Capture
{
	public sealed class Helpers
	{
		public static string GetReplaySrouceFilePath(string url)
		{
			// The prefix check ignores letter case because the URL is lowered first.
			if (!url.ToLower().Contains(@"ixnevia://media/replays/"))
			{
				return null;
			}

			return AttemptToGetResourceFromFile(url);
		}

        public static string AttemptToGetResourceFromFile(string sourceUrl)
        {
            string file = string.Empty;
            try
            {
                var uri = new Uri(sourceUrl);
                // Starting at index 2 skips the root "/" and the next segment, since the host is
                // not a segment.
                for (int i = 2; i < uri.Segments.Length; i++)
                {
                    file += uri.Segments[i];
                    if (i < uri.Segments.Length - 1)
                    {
                        file += "/";
                    }
                }

                // Nothing after the second segment yields null.
                if (string.IsNullOrEmpty(file))
                {
                    return null;
                }

                if (IxneVia.Client.Core.Web.CEF.Handlers.IxneviaResourceHandlers.IxneviaMediaUrlResourceHandler.GetScreenshotFilePathCustomUrl(uri, out var uiStreamPath))
                {
                    return uiStreamPath;
                }
            }
            catch (Exception ex)

            {
                // The logged URL is cut to 500 characters; its full length is logged separately.
                s_Logger.LogErrorEx($"AttemptToGetResourceFromFile [{sourceUrl.Substring(0, System.Math.Min(500, sourceUrl.Length))}] error [length:{sourceUrl.Length}]", ex);
                return null;
            }

            try
            {
                var relativePath = HttpUtility.UrlDecode(file);
                string serverPath = CombineWithinFolder((string)SettingsBL.StaticGeneral.Folders_VideoCapturesFolder, relativePath);
                // A directory, not a file, under the video captures folder is returned as is.
                if (serverPath != null && !System.IO.File.Exists(serverPath) && System.IO.Directory.Exists(serverPath))
                {
                    return serverPath;
                }

                // A path that escapes the video folder or is not a file there is tried under the
                // screen captures folder; that result is returned without an existence check and
                // is null if it also escapes.
                if (serverPath == null || !System.IO.File.Exists(serverPath))
                {
                    serverPath = CombineWithinFolder((string)SettingsBL.StaticGeneral.Folders_ScreenCapturesFolder, relativePath);
                }

                return serverPath;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Returns the combined path only when its full form equals the folder or lies under it,
        /// else null. Example: folder C:\V with "..\x" gives C:\x, which lacks the prefix C:\V\ and
        /// returns null; the appended separator also keeps "..\V2\a" (C:\V2\a) from passing. An
        /// empty folder is checked against the current directory.
        /// </summary>
        private static string CombineWithinFolder(string folder, string relativePath)
        {
            var combined = System.IO.Path.Combine(folder, relativePath);
            var basePath = System.IO.Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            var fullPath = System.IO.Path.GetFullPath(combined);
            var prefix = basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + System.IO.Path.DirectorySeparatorChar;
            if (!string.Equals(fullPath, basePath, StringComparison.OrdinalIgnoreCase) &&
                !fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            return combined;
        }

        private static readonly
            IxneVia.Client.CommonUtils.Logging.ILogger s_Logger = IxneVia.Client.CommonUtils.Logging.LogHelper.GetLogger(false);
    }
}
