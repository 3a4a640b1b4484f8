/*
 * Static helpers for file-system chores: listing files by extension, reading and comparing files,
 * classifying media by extension, mapping NT device paths to drive letters, and pruning old files
 * and folders. Each pruning method hands its work to a delegate started with BeginInvoke and
 * returns at once, so deletion runs on a thread-pool thread and its outcome never reaches the
 * caller. The file and folder pruners rank entries newest-created first, keep the first N and
 * delete the rest, and the game-file pruner applies that per name prefix. Device-path mapping
 * reads each drive's DOS device target through the Kernel32 QueryDosDevice import.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL.Utils
{
    public static class FileUtil
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        /// <summary>
        /// Maps a device name such as "C:" to its target path. A return of zero means the call
        /// failed.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode)]
        static extern uint QueryDosDevice([In] string lpDeviceName, [Out] StringBuilder lpTargetPath, [In] int ucchMax);
        
        /// <summary>
        /// Strips every leading and trailing double quote, so ""C:\x"" becomes C:\x. Inner quotes
        /// and whitespace are kept, and null or empty input comes back unchanged.
        /// </summary>
        public static string RemoveInvalidPrefix(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) { return filePath; }
            string trimmedPath = filePath;
            while (trimmedPath.StartsWith("\""))
            {
                trimmedPath = trimmedPath.Remove(0, 1);
            }
            while (trimmedPath.EndsWith("\""))
            {
                trimmedPath = trimmedPath.Remove(trimmedPath.Length - 1, 1);
            }
            return trimmedPath;
        }

        /// <summary>
        /// Returns false for null or empty input, for a path that Path.GetFileName or
        /// Path.GetDirectoryName throws on, for invalid path characters in the directory part and
        /// for invalid file-name characters in the name part. It never checks that the file exists.
        /// </summary>
        public static bool IsValidFileName(string i_FileName)
        {
            if (string.IsNullOrEmpty(i_FileName))
            {
                return false;
            }
            var myFileName = string.Empty;
            var myFullDirectoryPath = string.Empty;
            try
            {
                myFileName = Path.GetFileName(i_FileName);
                myFullDirectoryPath = Path.GetDirectoryName(i_FileName);
            }
            catch (Exception ex)
            {
                s_Logger.HandleCatch(ex, "Unable to parse filename or directory from: " + i_FileName);
                return false;
            }
            var invalidPathChars = Path.GetInvalidPathChars();
            // Any match ends the method with false, so the loop body runs at most once.
            foreach (var t in invalidPathChars.Where(t => myFullDirectoryPath.Contains(t)))
            {
                return false;
            }
            var invalidChars = Path.GetInvalidFileNameChars();
            foreach (var t in invalidChars.Where(t => myFileName.Contains(t)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Orders paths by last write time ascending, so a sort with it puts the oldest-written
        /// file first, and equal times compare as 0.
        /// </summary>
        static Comparison<string> newerComparison()
        {
            Comparison<string> fileTimeComparerFunc = new Comparison<string>((file1, file2) =>
            {
                var result = 0;
                var dateTime = File.GetLastWriteTime(file1);
                var dateTime2 = File.GetLastWriteTime(file2);
                if (dateTime > dateTime2)
                {
                    result = 1;
                }
                else
                {
                    result = dateTime == dateTime2 ? 0 : -1;
                }
                return result;
            });
            return fileTimeComparerFunc;
        }

        /// <summary>
        /// The lambda's parameters are swapped, so the comparison on creation time is reversed and
        /// a sort puts the newest-created file first.
        /// </summary>
        static Comparison<string> newestFirstComparison()
        {
            Comparison<string> fileTimeComparerFunc = new Comparison<string>((file2, file1) =>
            {
                var result = 0;
                var dateTime = File.GetCreationTime(file1);
                var dateTime2 = File.GetCreationTime(file2);
                if (dateTime > dateTime2)
                {
                    result = 1;
                }
                else
                {
                    result = dateTime == dateTime2 ? 0 : -1;
                }
                return result;
            });
            return fileTimeComparerFunc;
        }

        /// <summary>
        /// Gathers the matches for each extension through the single-extension overload, with Union
        /// dropping duplicate paths. It then sorts the combined list by last write time, oldest
        /// first, and returns an empty list when no extensions are given.
        /// </summary>
        public static IList<string> FetchFilesByExtension(string i_Folder, params string[] i_Extensions)
        {
            var result = new List<string>();
            foreach (var ext in i_Extensions)
            {
                // A single string argument binds to the (string, string) overload, because its
                // normal form is preferred over this params form, so this call is not recursion.
                result = result.Union(FetchFilesByExtension(i_Folder, ext)).ToList();
            }

            if (result != null)
            {
                result.Sort(newerComparison());
            }

            return result;
        }

        /// <summary>
        /// Splits a comma-separated list and concatenates each extension's matches in order,
        /// without removing duplicates or sorting. Entries are not trimmed, so "jpg, png" searches
        /// for "*. png".
        /// </summary>
        public static IList<string> FetchFilesByExtensions(string i_Folder, string i_Extensions)
        {
            var exts = i_Extensions.Split(new [] {','});
            IList<string> res = new List<string>();
            foreach (var ext in exts)
            {
                {
                    foreach (var s in FetchFilesByExtension(i_Folder, ext))
                    {
                        res.Add(s);
                    }
                }
            }
            return res;
        }
        
        /// <summary>
        /// Returns the files directly inside the folder that match *.extension. A missing folder or
        /// any listing error yields an empty list, and the error is logged.
        /// </summary>
        public static IList<string> FetchFilesByExtension(string i_Folder, string i_Extension)
        {
            string[] filesToReturn = null;
            try
            {
                if (!Directory.Exists(i_Folder)) { return new List<string>(); }
                filesToReturn = Directory.GetFiles(i_Folder, "*." + i_Extension);
            }
            catch (Exception ex)
            {
                s_Logger.HandleCatch(ex, "");
            }
            if (filesToReturn == null) { return new List<string>(); }
            return new List<string>(filesToReturn);
        }

        /// <summary>
        /// Opens the file read-only, sizes the array to the stream length and fills it with one
        /// Read call. Errors from opening the file reach the caller.
        /// </summary>
        public static byte[] ConvertToByteArray(string i_Filename)
        {
            var fs = new FileStream(i_Filename, FileMode.Open, FileAccess.Read);
            var fileData = new byte[fs.Length];
            fs.Read(fileData, 0, Convert.ToInt32(fs.Length));
            fs.Close();

            return fileData;
        }
        
        /// <summary>
        /// Lists the files matching i_FilesFilter in the top folder only, orders them
        /// newest-created first and deletes from index i_NumberOfNewerFilesToSkipDelete onward;
        /// with a keep count of 3 and five matches, the two oldest go. Exclusion is only tested
        /// from that index on, so excluded files among the newest N still use up kept slots, and
        /// failed deletes are ignored.
        /// </summary>
        public static void DeleteOldFiles(string i_Folder, string i_FilesFilter, int i_NumberOfNewerFilesToSkipDelete, string exclude_files = "")
        {
            // There is no EndInvoke, so an exception from listing the folder is lost rather than
            // thrown to the caller.
            new Action(() =>
            {
                s_Logger.LogVerbose("deleting old files - filter: {0} (keeping {1})", i_FilesFilter, i_NumberOfNewerFilesToSkipDelete);
                var files = new List<string>(Directory.GetFiles(i_Folder, i_FilesFilter, SearchOption.TopDirectoryOnly));
                files.Sort(newestFirstComparison());
                for (var i = i_NumberOfNewerFilesToSkipDelete; i < files.Count; i++)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(exclude_files) && files[i].Contains(exclude_files))
                        {
                            continue;
                        }
                        File.Delete(files[i]);
                    }
                    catch {}
                }
            }).BeginInvoke(null, null);
        }

        /// <summary>
        /// Groups *.Game.html files by the part of the name before the first underscore, so
        /// chess_1.Game.html falls under chess. For each group it starts DeleteOldFiles with the
        /// pattern chess_*.Game.html to keep that group's newest N. Any exception silently stops
        /// the remaining groups.
        /// </summary>
        public static void DeleteOldIxneviaGameFiles(string i_Folder, int i_NumberOfNewerFilesToSkipDelete)
        {
            new Action(() =>
            {
                try
                {
                    var files = new List<string>(Directory.GetFiles(i_Folder, "*.Game.html", SearchOption.TopDirectoryOnly));
                    files.Sort(newestFirstComparison());
                    var gamesList = new List<string>();
                    foreach (var file in files)
                    {
                        var name = new FileInfo(file).Name;
                        
                        var firstPart = name.Split(new[] {"_"}, StringSplitOptions.RemoveEmptyEntries)[0];
                        // A prefix is skipped when a prefix already seen starts with it, so once
                        // abc is recorded, a later ab group is not pruned.
                        if (gamesList.Any(x => x.StartsWith(firstPart))) { continue; }
                        gamesList.Add(firstPart);
                        DeleteOldFiles(i_Folder, firstPart + "_*.Game.html", i_NumberOfNewerFilesToSkipDelete);
                    }
                    
                }
                catch {}
            }).BeginInvoke(null, null);
        }

        /// <summary>
        /// Deletes every top-level subdirectory except the first N in newerComparisonDirs order,
        /// which is newest-created first, removing each one recursively. A failed delete is logged
        /// and the loop moves on.
        /// </summary>
        public static void DeleteOldFolder(string i_Folder, int i_NumberOfNewerDirsToSkipDelete)
        {
            new Action(() =>
            {
                var dirs = new List<string>(Directory.GetDirectories(i_Folder, "*.*", SearchOption.TopDirectoryOnly));
                dirs.Sort(newerComparisonDirs());
                for (var i = i_NumberOfNewerDirsToSkipDelete; i < dirs.Count; i++)
                {
                    try
                    {
                        Directory.Delete(dirs[i], true);
                    }
                    catch (Exception e)
                    {
                        s_Logger.LogInfo("Unable to delete old directory: " + dirs[i]);
                        s_Logger.HandleCatch(e, "");
                    }
                }
            }).BeginInvoke(null, null);
        }
		public static DateTime dir1Time { get; set;}
		public static DateTime dir2Time { get; set;}
        /// <summary>
        /// Uses the same swapped-parameter form as newestFirstComparison. It reads times with
        /// File.GetCreationTime on each directory path, so a sort puts the newest first.
        /// </summary>
        static Comparison<string> newerComparisonDirs()
        {
            Comparison<string> fileTimeComparerFunc = new Comparison<string>((dir2, dir1) =>
            {
                var result = 0;
				var dir1CreationTime = File.GetCreationTime(dir1);
                var dir2CreationTime = File.GetCreationTime(dir2);
                if (dir1CreationTime > dir2CreationTime)
                {

                    result = 1;
                }
                else
                {
                    result = dir1CreationTime == dir2CreationTime ? 0 : -1;
                }
                return result;
            });
            return fileTimeComparerFunc;
        }
        /// <summary>
        /// Returns false if either file is missing or the lengths differ, and otherwise compares 10
        /// KB chunks until both streams end, so two empty files are equal. Errors from opening or
        /// reading reach the caller.
        /// </summary>
        public static bool FilesEqual(string i_PathA, string i_PathB)
        {
            if (!File.Exists(i_PathA) ||
                !File.Exists(i_PathB))
            {
                return false;
            }

            using (var fsA = new FileStream(i_PathA, FileMode.Open, FileAccess.Read))
            {
                using (var fsB = new FileStream(i_PathB, FileMode.Open, FileAccess.Read))
                {
                    if (fsA.Length != fsB.Length)
                    {
                        return false;
                    }

                    byte[] potentialFileSegmentA = new byte[10240];
                    byte[] potentialFileSegmentB = new byte[10240];

                    int readBytesA, readBytesB;
                    // Whole buffers are compared even on a short final read. The bytes past the
                    // count are left over from the previous chunk, which already matched, or are
                    // zero on the first pass, so equal counts keep the test exact.
                    do
                    {
                        readBytesA = fsA.Read(potentialFileSegmentA, 0, potentialFileSegmentA.Length);
                        readBytesB = fsB.Read(potentialFileSegmentB, 0, potentialFileSegmentB.Length);

                        // Both reads returning zero on the same pass means every earlier chunk
                        // matched.
                        if (readBytesA == 0 &&
                            readBytesB == 0)
                        {
                            return true;
                        }

                    } while (readBytesA == readBytesB && 
                             potentialFileSegmentA.SequenceEqual(potentialFileSegmentB));

                    return false;
                }
            }
        }

        private static HashSet<string> _imageExtensions = new HashSet<string> {"jpg", "png"};
        /// <summary>
        /// gif counts as a video here, not an image, and the entries are lower-case without the
        /// dot.
        /// </summary>
        private static HashSet<string> _videoExtensions = new HashSet<string> {"mp4", "flv", "gif", "webm"};
        
        /// <summary>
        /// Takes the extension after its dot and lower-cases it, so photo.JPG counts as an image. A
        /// null file, or one with no extension, gives false.
        /// </summary>
        public static bool IsImage(FileInfo file)
        {
            if (file == null) return false;
            if (file.Extension.Length <= 1) return false;
            var ext = file.Extension.Substring(1);
            return _imageExtensions.Contains(ext.ToLower());
        }
        
        public static bool IsVideo(FileInfo file)
        {
            if (file == null) return false;
            if (file.Extension.Length <= 1) return false;
            var ext = file.Extension.Substring(1);
            return _videoExtensions.Contains(ext.ToLower());
        }
        /// <summary>
        /// Converts an NT device path to a drive-letter path. It finds the first drive whose device
        /// target prefixes the path, ignoring case, and swaps that prefix for the letter: if C:
        /// maps to \Device\HarddiskVolume3, then \Device\HarddiskVolume3\x becomes C:\x. Returns
        /// null when no drive matches.
        /// </summary>
        public static string FromDevicePath(string devicePath)
        {
            var match = System.Array.Find(
                DriveInfo.GetDrives(), 
                drive => devicePath.StartsWith(
                    drive.GetDevicePath(), 
                    StringComparison.InvariantCultureIgnoreCase));

            if (null == match) return null;

            return devicePath.ReplaceFirst(
                match.GetDevicePath(), 
                match.GetDriveLetter());
        }

        /// <summary>
        /// Asks QueryDosDevice for the target of the two-character drive name, using a
        /// 128-character buffer. A zero result maps to null.
        /// </summary>
        static string GetDevicePath(this DriveInfo driveInfo)
        {
            var builder = new StringBuilder(128);
            if (QueryDosDevice(driveInfo.GetDriveLetter(), builder, builder.Capacity + 1) == 0)
            {
                return null;
            }
            return builder.ToString();
        }

        /// <summary>
        /// DriveInfo.Name looks like C:\, so the first two characters give C: without the trailing
        /// separator.
        /// </summary>
        static string GetDriveLetter(this DriveInfo driveInfo)
        {
            return driveInfo.Name.Substring(0, 2);
        }

        /// <summary>
        /// Replaces only the first occurrence, found with a case-sensitive IndexOf. Text that lacks
        /// the search string comes back unchanged.
        /// </summary>
        static string ReplaceFirst(this string text, string search, string replace)
        {
            int pos = text.IndexOf(search);
            if (pos < 0)
            {
                return text;
            }
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }
    }
}
