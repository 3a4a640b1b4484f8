using System;
using System.IO;
using System.Linq;
using IxneVia.Client.BL.Framework.Settings;

namespace IxneVia.Client.Core.ODKv2
{
    /// <summary>
    /// The files behind the client's media addresses: "ixnevia://media/videos/..." (and the
    /// streams' "recordings/...") in the video captures folder, "ixnevia://media/screenshots/..."
    /// in the screen captures folder.
    /// </summary>
    public static class IxneviaVideos
    {
        public static string GetVideoResourcePath(string i_Url)
        {
            return GetMediaFilePathFromIxneviaMediaUrl(i_Url);
        }

        /// <summary>
        /// The local path of a media address (urlEncoded: its path is escaped); null when the
        /// address is no media one or leads outside its folder.
        /// </summary>
        public static string GetMediaFilePathFromIxneviaMediaUrl(string i_Url, bool urlEncoded = true)
        {
            const string prefix = "ixnevia://media/";
            if (string.IsNullOrEmpty(i_Url) || !i_Url.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return null;

            string[] parts = i_Url.Substring(prefix.Length).Split(new[] { '/' }, 2);
            if (parts.Length < 2)
                return null;

            string folder;
            if (parts[0].Equals("videos", StringComparison.OrdinalIgnoreCase) || parts[0].Equals("recordings", StringComparison.OrdinalIgnoreCase))
                folder = SettingsBL.StaticGeneral.Folders_VideoCapturesFolder.Value;
            else if (parts[0].Equals("screenshots", StringComparison.OrdinalIgnoreCase))
                folder = SettingsBL.StaticGeneral.Folders_ScreenCapturesFolder.Value;
            else
                return null;

            string relative = parts[1].Split('?', '#').First();
            if (urlEncoded)
                relative = Uri.UnescapeDataString(relative);

            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string path = Path.GetFullPath(Path.Combine(root, relative.Replace('/', Path.DirectorySeparatorChar)));
            return path.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? path : null;
        }
    }
}
