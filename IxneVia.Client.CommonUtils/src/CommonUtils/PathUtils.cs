using System;
using System.IO;
using System.Linq;

namespace IxneVia.Client.CommonUtils
{
    public static class PathUtils
    {
        private static readonly char[] s_InvalidNameChars = Path.GetInvalidFileNameChars().Concat(Path.GetInvalidPathChars()).Distinct().ToArray();

        /// <summary>
        /// The name without the characters a file or folder name cannot hold, e.g. "a:b?" gives
        /// "ab"; null gives "".
        /// </summary>
        public static string ValidateNamePathString(string i_Name)
        {
            return new string((i_Name ?? string.Empty).Where(c => !s_InvalidNameChars.Contains(c)).ToArray()).Trim();
        }

        /// <summary>
        /// The absolute form of the path ("." and ".." resolved), without a trailing separator, so
        /// two spellings of one folder compare equal.
        /// </summary>
        public static string NormalizePath(string i_Path)
        {
            string full = Path.GetFullPath(i_Path);
            string root = Path.GetPathRoot(full);
            return full.Length > root.Length ? full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) : full;
        }

        /// <summary>
        /// The client's runtime folder, above the version folder it runs from; null on error.
        /// </summary>
        public static string SafeGetIxneviaRuntimeDirectory()
        {
            try
            {
                string dir = HelperConstants.DllDirectory;
                return Version.TryParse(Path.GetFileName(dir), out _) ? Path.GetDirectoryName(dir) : dir;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The folder of the running version of the client; null on error.
        /// </summary>
        public static string SafeGetIxneviaRuntimeDirectoryWithVersion()
        {
            try
            {
                return HelperConstants.DllDirectory;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
