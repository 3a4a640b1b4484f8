using System;
using System.IO;

namespace IxneVia.Client.CommonUtils.Utils;

public static class CrashpadUploadGuard
{
    private const int k_MaxPidDigits = 10; // fits in uint32

    /// <summary>
    /// Either header marks a request as coming from a web page; only both empty counts as not
    /// browser-originated.
    /// </summary>
    public static bool IsBrowserOriginated(string origin, string referer)
    {
        return !string.IsNullOrEmpty(origin) || !string.IsNullOrEmpty(referer);
    }

    // Matches on the media-type part only; `multipart/form-data; boundary=x; charset=utf-8`
    // is standard for a form POST. Leading whitespace is ignored.
    public static bool IsExpectedContentType(string contentType)
    {
        const string expected = "multipart/form-data";
        return !string.IsNullOrEmpty(contentType)
               && contentType.TrimStart().StartsWith(expected, StringComparison.OrdinalIgnoreCase);
    }

    // Rebuilds the metadata file name from the digits of the PID value so a supplied value
    // can't name another file (traversal) or be malformed.
    public static bool TryGetMetadataFileName(string pid, out string fileName)
    {
        fileName = null;
        // Ten digits is the most a uint32 can need; longer input is refused before parsing.
        if (string.IsNullOrEmpty(pid) || pid.Length > k_MaxPidDigits)
        {
            return false;
        }

        foreach (char c in pid)
        {
            // Only ASCII digits pass, so signs, spaces and other digit sets never reach the
            // parser.
            if (c < '0' || c > '9')
            {
                return false;
            }
        }

        // Ten digits can still overflow, for example 9999999999, so the parse must succeed too.
        if (!uint.TryParse(pid, out uint value))
        {
            return false;
        }

        // Built from the parsed number, so leading zeros drop: "007" gives "7.json".
        fileName = value + ".json";
        return true;
    }

    // Confines an in-folder dump name: rejects separators, rooted paths, NTFS alternate data
    // streams, `.` / `..`, and leading/trailing whitespace, then asserts the resolved path
    // stays in `folder` (so it can't be read or deleted outside).
    public static bool TryResolveDumpPath(string folder, string fileName, out string path)
    {
        path = null;
        if (string.IsNullOrEmpty(folder) || string.IsNullOrWhiteSpace(fileName))
        {
            return false;
        }

        // Colons are refused separately to block alternate data streams such as "a.dmp:x".
        if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
            || fileName.IndexOf(':') >= 0
            || fileName == "."
            || fileName == ".."
            || fileName != fileName.Trim())
        {
            return false;
        }

        try
        {
            string root = Path.GetFullPath(folder)
                               .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string combined = Path.GetFullPath(Path.Combine(root, fileName));
            // The parent of the resolved path must equal the folder exactly, so a name resolving
            // into a subfolder or elsewhere is refused.
            if (!string.Equals(Path.GetDirectoryName(combined), root, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            path = combined;
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
