using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    /// <summary>
    /// File and folder helpers: safe names, MD5 of files, zip packing, deletes and moves that
    /// do not throw.
    /// </summary>
    public static class FilesHelper
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        /// <summary>
        /// The name with every character that a file name may not hold replaced by '_'.
        /// </summary>
        public static string SafeFileName(string i_Name)
        {
            if (string.IsNullOrEmpty(i_Name))
            {
                return i_Name;
            }
            char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            var result = new StringBuilder(i_Name.Length);
            foreach (char c in i_Name)
            {
                result.Append(invalid.Contains(c) || char.IsControl(c) ? '_' : c);
            }
            return result.ToString();
        }

        /// <summary>
        /// The path with every character a path may not hold replaced by '_'.
        /// </summary>
        public static string SafePath(string i_Path)
        {
            if (string.IsNullOrEmpty(i_Path))
            {
                return i_Path;
            }
            char[] invalid = Path.GetInvalidPathChars().Concat(new[] { '*', '?', '"', '<', '>', '|' }).ToArray();
            var result = new StringBuilder(i_Path.Length);
            foreach (char c in i_Path)
            {
                result.Append(invalid.Contains(c) || char.IsControl(c) ? '_' : c);
            }
            return result.ToString();
        }

        /// <summary>
        /// Lower-case hex MD5 of the file's bytes.
        /// </summary>
        public static string GetMD5HashFromFile(string i_FilePath)
        {
            using (var stream = new FileStream(i_FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(stream).Select(b => b.ToString("x2")));
            }
        }

        public static string CurrentProcessRunningDir()
        {
            return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        }

        /// <summary>
        /// Deletes the file if it is there; false (logged when i_LogError) when it cannot be
        /// deleted.
        /// </summary>
        public static bool SafeDeleteFile(string i_FilePath, bool i_LogError = true)
        {
            try
            {
                if (File.Exists(i_FilePath))
                {
                    File.SetAttributes(i_FilePath, FileAttributes.Normal);
                    File.Delete(i_FilePath);
                }
                return true;
            }
            catch (Exception ex)
            {
                if (i_LogError)
                {
                    s_Logger.LogWarningEx("Failed to delete " + i_FilePath, ex);
                }
                return false;
            }
        }

        /// <summary>
        /// Deletes the folder, clearing read-only attributes first; with i_Recursive its content
        /// goes too. False when it cannot be deleted.
        /// </summary>
        public static bool ForceDeleteDirectory(string i_Path, bool i_Recursive)
        {
            try
            {
                if (!Directory.Exists(i_Path))
                {
                    return true;
                }
                if (i_Recursive)
                {
                    foreach (string file in Directory.GetFiles(i_Path, "*", SearchOption.AllDirectories))
                    {
                        File.SetAttributes(file, FileAttributes.Normal);
                    }
                }
                Directory.Delete(i_Path, i_Recursive);
                return true;
            }
            catch (Exception ex)
            {
                s_Logger.LogWarningEx("Failed to delete folder " + i_Path, ex);
                return false;
            }
        }

        [DllImport("kernel32.dll", EntryPoint = "MoveFileEx", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool NativeMoveFileEx(string lpExistingFileName, string lpNewFileName, int dwFlags);

        private const int MOVEFILE_REPLACE_EXISTING = 0x1;
        private const int MOVEFILE_COPY_ALLOWED = 0x2;

        /// <summary>
        /// Moves a file, replacing the target when i_ReplaceExisting, across volumes too. Throws
        /// when the move fails.
        /// </summary>
        public static void MoveFileEx(string i_Source, string i_Target, bool i_ReplaceExisting)
        {
            try
            {
                if (NativeMoveFileEx(i_Source, i_Target, MOVEFILE_COPY_ALLOWED | (i_ReplaceExisting ? MOVEFILE_REPLACE_EXISTING : 0)))
                {
                    return;
                }
                throw new IOException("MoveFileEx failed: " + Marshal.GetLastWin32Error());
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                if (i_ReplaceExisting && File.Exists(i_Target))
                {
                    File.Delete(i_Target);
                }
                File.Move(i_Source, i_Target);
            }
        }

        /// <summary>
        /// Zips the folder's content into the file (replacing it); with i_IncludeHidden hidden
        /// files are packed too.
        /// </summary>
        public static void PackZip(string i_ZipFile, string i_Folder, bool i_IncludeHidden = false)
        {
            if (File.Exists(i_ZipFile))
            {
                File.Delete(i_ZipFile);
            }
            using (var zip = new Ionic.Zip.ZipFile())
            {
                foreach (string file in Directory.GetFiles(i_Folder, "*", SearchOption.AllDirectories))
                {
                    if (!i_IncludeHidden && (File.GetAttributes(file) & FileAttributes.Hidden) != 0)
                    {
                        continue;
                    }
                    string relativeFolder = Path.GetDirectoryName(file.Substring(i_Folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length + 1));
                    zip.AddFile(file, relativeFolder ?? string.Empty);
                }
                zip.Save(i_ZipFile);
            }
        }

        /// <summary>
        /// Extracts the zip into the folder, overwriting; false (logged) on failure.
        /// </summary>
        public static bool UnpackZip(string i_ZipFile, string i_Folder)
        {
            try
            {
                Directory.CreateDirectory(i_Folder);
                using (var zip = Ionic.Zip.ZipFile.Read(i_ZipFile))
                {
                    zip.ExtractAll(i_Folder, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                }
                return true;
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Failed to unpack " + i_ZipFile + " to " + i_Folder, ex);
                return false;
            }
        }
    }
}
