using System;
using System.IO;
using System.Linq;
using System.Text;

namespace IxneVia.Client.CommonUtils.Utils
{
    /// <summary>
    /// Whether one launch's own log records a clean close.
    /// </summary>
    public static class SessionLog
    {
        /// <summary>
        /// How much of the file's end to read by default.
        /// </summary>
        public const int kTailBytes = 4096;

        /// <summary>
        /// The log this launch wrote: of the files matching the pattern in the folder and its
        /// subfolders whose last write is at or after the session start, the one created first.
        /// Null when there is none, or when the folder cannot be read.
        /// </summary>
        public static string Find(string folder, string pattern, DateTime sessionStartUtc)
        {
            try
            {
                // The catch covers bad patterns and folders that cannot be read or vanish during
                // enumeration, not just a missing folder.
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                    return null;

                // A file touched in this session but created earlier still ranks by creation, so a
                // log reused across sessions can win over a newer one.
                return new DirectoryInfo(folder).EnumerateFiles(pattern, SearchOption.AllDirectories)
                    .Where(file => file.LastWriteTimeUtc >= sessionStartUtc)
                    .OrderBy(file => file.CreationTimeUtc)
                    .Select(file => file.FullName)
                    .FirstOrDefault();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Whether the file's last write is at or after <paramref name="sinceUtc"/>: whether the
        /// session actually wrote it, as opposed to bytes a past session left behind. False when
        /// there is no file or it cannot be read.
        /// </summary>
        public static bool WrittenSince(string logPath, DateTime sinceUtc)
        {
            try
            {
                return File.Exists(logPath) && File.GetLastWriteTimeUtc(logPath) >= sinceUtc;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Whether the last <paramref name="tailBytes"/> of the file contain
        /// <paramref name="marker"/>. False when the file cannot be read.
        /// </summary>
        public static bool EndsWith(string logPath, string marker, int tailBytes = kTailBytes)
        {
            try
            {
                using (var stream = new FileStream(logPath, FileMode.Open, FileAccess.Read,
                    FileShare.ReadWrite | FileShare.Delete))
                {
                    // A file shorter than the tail is read whole; an empty file gives no bytes,
                    // and nothing matches unless the marker is empty.
                    var count = (int)Math.Min(stream.Length, tailBytes);
                    // Sharing read, write and delete lets the log be read while the game still
                    // holds it open.
                    stream.Seek(-count, SeekOrigin.End);

                    // Read to the count asked for, not once: a single Read may return bytes short.
                    var bytes = new byte[count];
                    var offset = 0;
                    while (offset < count)
                    {
                        var read = stream.Read(bytes, offset, count - offset);
                        if (read == 0)
                            break;
                        offset += read;
                    }

                    // The tail can begin in the middle of a multi-byte character; that one
                    // character decodes wrongly, but any marker after it is still found.
                    return Encoding.UTF8.GetString(bytes, 0, offset).Contains(marker);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
