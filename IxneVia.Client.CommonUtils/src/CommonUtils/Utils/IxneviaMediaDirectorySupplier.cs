/*
 * Builds a list of media entries sorted oldest first, for a quota supplier that hands out and
 * removes entries under a root folder. GetSupply scans the tree once on first call and caches the
 * result. Folders whose names end in a parsable "_date_time" pair are added as single Directory
 * entries keyed by that time. Other folders are searched further, and .mp4 files are keyed by
 * their creation time. RemoveFromSupply drops an entry from the cached list and deletes the
 * thumbnails of a removed video.
 */
using System;
using System.Collections.Generic;
using System.IO;

using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.CommonUtils.Utils
{
    /// <summary>
    /// Uses the default DateTime order, so index 0 of the sorted list holds the oldest entry.
    /// </summary>
    class AscendedDateComparer : IComparer<DateTime>
    {
        public int Compare(DateTime x, DateTime y)
            => Comparer<DateTime>.Default.Compare(x, y);
    }

    public struct ListContent
    {
        public FileType Type { get; set; }
        public string FullPath { get; set; }
    }

    /// <summary>
    /// Keys must be unique: SortedList.Add throws when a second entry has the same time.
    /// </summary>
    public class DateTimeSortedList : SortedList<DateTime, ListContent>
    {
        public DateTimeSortedList() : base(new AscendedDateComparer())
        {
        }
    }

    public static class MediaSessionUtils
    {
        public const string kSessionTimeFormat = "MM-dd-yyyy_H-mm-ss-fff";

        /// <summary>
        /// Returns DateTime.MinValue when the name has no "_" or its last two "_" parts do not
        /// parse; callers treat MinValue as "not a session folder".
        /// </summary>
        public static DateTime ParseSessionFolderDateTime(FileSystemInfo sessionFolder)
        {
            DateTime sessionTime = DateTime.MinValue;
            try
            {
                var split = sessionFolder.Name.Split('_');
                if (split.Length < 2)
                {
                    return sessionTime;
                }

                // The time is the last "_" part and the date the one before it, matching
                // kSessionTimeFormat "MM-dd-yyyy_H-mm-ss-fff".
                string time = split[split.Length - 1];
                sessionTime = ParseSessionDateTime(split[split.Length - 2], time);
                // Handle the case when the date string has been changed (user can delete thumbnails).
                // Session folder already has valid CreationTime - override it to prevent cleaning after every SD ON/OFF
                if (sessionTime != DateTime.MinValue && sessionFolder.CreationTime > sessionTime)
                {
                    return sessionFolder.CreationTime;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(string.Format("Parse session media folder list error: " + sessionFolder.FullName, e));
            }

            return sessionTime;
        }

        /// <summary>
        /// The date is read as month-day-year. A time with fewer than three "-" parts leaves the
        /// result at midnight. If a time part fails to parse, the parts read before it are kept and
        /// the rest stay 0. An out-of-range date, such as month 13, makes the DateTime constructor
        /// throw, and MinValue is returned.
        /// </summary>
        static DateTime ParseSessionDateTime(string date, string time)
        {
            var value = DateTime.MinValue;
            try
            {
                var s = date.Split('-');
                if (s.Length < 3)
                {
                    return value;
                }

                int m = int.Parse(s[0]);
                int d = int.Parse(s[1]);
                int y = int.Parse(s[2]);

                int hh = 0;
                int mm = 0;
                int ss = 0;
                var ts = time.Split('-');
                if (ts != null && ts.Length > 2)
                {
                    try
                    {
                        // Time may be "H-mm-ss" or "H-mm-ss-fff" - only hours, minutes and seconds are used
                        hh = int.Parse(ts[0]);
                        mm = int.Parse(ts[1]);
                        ss = int.Parse(ts[2]);
                    }
                    catch {}
                }

                return new DateTime(y, m, d, hh, mm, ss);
            } 
            catch {}
            return value;
        }

        static readonly ILogger _logger = LogHelper.GetLogger();
    }

    public class IxneviaMediaDirectorySupplier : FileQuotaDirectorySupplier
    {
        protected static readonly ILogger _logger = LogHelper.GetLogger();
        protected const string kVideoExt = ".mp4";
        protected DateTimeSortedList _sortedContent;

        public IxneviaMediaDirectorySupplier(string rootDirectory) : base(rootDirectory) {}

        /// <summary>
        /// The scan runs only when the list is still null. Later calls return the cached list, so
        /// files added on disk afterwards are not picked up.
        /// </summary>
        public override DateTimeSortedList GetSupply()
        {
            if (_sortedContent == null)
            {
                _sortedContent = new DateTimeSortedList();
                PopulateContent(RootDirectory);
            }

            return _sortedContent;
        }

        /// <summary>
        /// If GetSupply has not run, _sortedContent is null and the exception is swallowed, so
        /// nothing is removed. Directory entries are only dropped from the list here; their files
        /// are left on disk.
        /// </summary>
        public override void RemoveFromSupply(DateTime key)
        {
            try
            {
                if (_sortedContent.ContainsKey(key))
                {
                    var content = _sortedContent[key];
                    // The extension test is case-sensitive, so ".MP4" files get no thumbnail
                    // cleanup.
                    if (Path.GetExtension(content.FullPath) == kVideoExt)
                    {
                        RemoveMediaThumbnail(content.FullPath);
                    }

                    _sortedContent.Remove(key);
                }
            }
            catch { }
        }

        void PopulateContent(string rootFolder)
        {
            if (!Directory.Exists(rootFolder))
            {
                return;
            }

            try
            {
                var directoryInfo = new DirectoryInfo(rootFolder);
                var entries = directoryInfo.GetFileSystemInfos();
                // Entries directly under the root are not tested as session folders. A session
                // folder at this level is searched inside instead of being added whole.
                foreach (var d in entries)
                {
                    AddContentToList(d.FullName);
                }
            }
            catch
            {
                _logger.LogError("Failed to populate media list");
            }
        }

        /// <summary>
        /// A directory's children are each tried as a session folder first, and are only searched
        /// further when their name gives no session time.
        /// </summary>
        void AddContentToList(string fullPath)
        {
            try
            {
                if (Directory.Exists(fullPath))
                {
                    var directoryInfo = new DirectoryInfo(fullPath);
                    var entries = directoryInfo.GetFileSystemInfos();
                    foreach (var d in entries)
                    {
                        if (!TryAddSessionFolder(d))
                        {
                            AddContentToList(d.FullName);
                        }
                    }
                }
                else if (File.Exists(fullPath))
                {
                    var fileInfo = new FileInfo(fullPath);
                    if (fileInfo.Extension == kVideoExt)
                    {
                        // Only exact ".mp4" files are listed, keyed by CreationTime. A key that is
                        // already present makes Add throw; the catch below logs it and stops the
                        // scan of the current directory.
                        _sortedContent.Add(fileInfo.CreationTime, new ListContent() {
                            FullPath = fileInfo.FullName,
                            Type = FileType.File
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx($"Build sorted media list error: {fullPath}", ex);
            }
        }

        bool TryAddSessionFolder(FileSystemInfo sessionFolder)
        {
            DateTime sessionTime = MediaSessionUtils.ParseSessionFolderDateTime(sessionFolder);
            if (sessionTime == DateTime.MinValue)
            {
                return false;
            }

            _sortedContent.Add(sessionTime, new ListContent() {
                FullPath = sessionFolder.FullName,
                Type = FileType.Directory
            });

            return true;
        }

        void RemoveMediaThumbnail(string fullPath)
        {
            try
            {
                string d = Path.GetDirectoryName(fullPath);
                // Thumbnails are looked for in a "Thumbnails" folder beside the video.
                string thumbnailsFolder = Path.Combine(d, "Thumbnails");
                if (!Directory.Exists(thumbnailsFolder))
                {
                    return;
                }

                // Select all thumbnails whose names start with the video's file name
                string[] files = Directory.GetFiles(thumbnailsFolder, Path.GetFileNameWithoutExtension(fullPath) + ".*");
                foreach(string file in files)
                {
                    var f = Path.Combine(thumbnailsFolder, file);
                    if (File.Exists(f))
                    {
                        File.Delete(f);
                    }
                }
            }
            catch {}
        }
    }
}
