using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IxneVia.Client.CommonUtils.Utils;

public static class LocalDumpPolicy
{
    // The client's own dump folder; `IsIxneviaDumpFolder` recognises it by its tail.
    public const string IxneviaDumpFolder = @"%localappdata%\Ixnevia\CrashDumps";
    private const string k_IxneviaDumpFolderTail = @"\Ixnevia\CrashDumps";

    public static bool IsIxneviaProcessName(string fileName)
    {
        return IxneviaProcessNames.Any(name => string.Equals(name, fileName, StringComparison.OrdinalIgnoreCase));
    }

    // Ixnevia's own value ends in this regardless of the user-profile prefix, so trailing
    // slashes are trimmed first. Case-insensitive because Windows paths are.
    public static bool IsIxneviaDumpFolder(string dumpFolder)
    {
        if (string.IsNullOrWhiteSpace(dumpFolder))
        {
            return false;
        }

        // For example "C:\\Users\\a\\AppData\\Local\\Ixnevia\\CrashDumps\\ " matches once trimmed.
        return dumpFolder.Trim().TrimEnd('\\', '/')
            .EndsWith(k_IxneviaDumpFolderTail, StringComparison.OrdinalIgnoreCase);
    }

    // An existing key may be replaced only when its dump folder is the client's own.
    public static bool MayReplace(bool keyExists, string existingDumpFolder)
    {
        // A missing key may always be created; an existing key is replaced only when it already
        // points at the client's folder.
        return !keyExists || IsIxneviaDumpFolder(existingDumpFolder);
    }

    // Accepts a plain .exe name that is one of the client's processes, or that names no
    // binary in any of the given Windows folders.
    public static bool IsAcceptableCallerName(
        string fileName,
        IEnumerable<string> windowsFolders,
        out string reason)
    {
        reason = null;

        // Invalid file-name characters include separators, so any path with a folder part is
        // refused here.
        if (string.IsNullOrWhiteSpace(fileName) || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            reason = "not a plain file name";
            return false;
        }

        if (!fileName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
        {
            reason = "not an .exe";
            return false;
        }

        // Client process names are accepted before the Windows folders are searched.
        if (IsIxneviaProcessName(fileName))
        {
            return true;
        }

        // A name shared with a Windows binary is refused, so the client cannot change dump
        // settings for it.
        foreach (string folder in windowsFolders ?? Enumerable.Empty<string>())
        {
            try
            {
                if (File.Exists(Path.Combine(folder, fileName)))
                {
                    reason = "the name of a Windows binary in " + folder;
                    return false;
                }
            }
            catch
            {
                // An unreadable folder cannot vouch for the name.
                reason = "could not check " + folder;
                return false;
            }
        }

        return true;
    }

    // Where Windows binaries live, derived from the Windows folder; none when it cannot be
    // resolved.
    public static IEnumerable<string> WindowsBinaryFolders()
    {
        var windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        if (string.IsNullOrEmpty(windows))
        {
            yield break;
        }

        yield return windows;
        yield return Path.Combine(windows, "System32");
        yield return Path.Combine(windows, "SysWOW64");
        // Sysnative resolves only for a 32-bit process on 64-bit Windows; elsewhere the file check
        // finds nothing there.
        yield return Path.Combine(windows, "Sysnative");
    }

    public static readonly IReadOnlyList<string> IxneviaProcessNames = new[]
    {
        "ixnevia.exe",
        "ixneviabrowser.exe",
        "ow-obs.exe",
        "ow-overlay.exe",
        "owobs-ffmpeg-mux.exe",
        "IxneviaUpdater.exe",
    };
}
