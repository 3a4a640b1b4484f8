using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IxneVia.Client.CommonUtils.Utils
{
    /// <summary>
    /// where one game writes its logs: the folder, the file name pattern, whether subfolders are searched
    ///     too, and whether crash dumps are collected from it.
    /// </summary>
    public sealed class GameLogSource
    {
        private bool _allowDumps;

        public GameLogSource(string label, string folder, string pattern)
        {
            Label = label;
            Folder = folder;
            Pattern = pattern;
        }

        /// <summary>
        /// how a source is named in a report
        /// </summary>
        public string Label { get; }

        /// <summary>
        /// the folder the logs are in
        /// </summary>
        public string Folder { get; }

        /// <summary>
        /// what the file name has to match
        /// </summary>
        public string Pattern { get; }

        /// <summary>
        /// what kind of files the source holds
        /// </summary>
        public GameLogSourceKind Kind { get; set; }

        /// <summary>
        /// whether the subfolders of the folder are searched too
        /// </summary>
        public bool Recursive { get; set; }

        /// <summary>
        /// whether crash dumps are collected - always for a source of kind Dumps
        /// </summary>
        public bool AllowDumps
        {
            // A Dumps source always collects dumps, whatever was set.
            get { return _allowDumps || Kind == GameLogSourceKind.Dumps; }
            set { _allowDumps = value; }
        }

        /// <summary>
        /// a subfolder pattern that has to match too
        /// </summary>
        public string SubfolderPattern { get; set; }

        /// <summary>
        /// a file name to prefer - where a file of this name is among the files, only it is taken
        /// </summary>
        public string PreferredFile { get; set; }

        /// <summary>
        /// the files to take - those named PreferredFile where there are any, all of them otherwise
        /// </summary>
        public List<T> Pick<T>(IEnumerable<T> files, Func<T, string> nameOf)
        {
            List<T> all = files.ToList();
            if (String.IsNullOrEmpty(PreferredFile)) return all;

            List<T> preferred = all.Where(file => String.Equals(nameOf(file), PreferredFile, StringComparison.OrdinalIgnoreCase)).ToList();
            // If no file has the preferred name, every file is taken instead of none.
            return preferred.Count > 0 ? preferred : all;
        }

        /// <summary>
        /// the same source at another folder
        /// </summary>
        public GameLogSource WithFolder(string folder)
        {
            return new GameLogSource(Label, folder, Pattern)
            {
                Kind = Kind,
                Recursive = Recursive,
                AllowDumps = _allowDumps,
                SubfolderPattern = SubfolderPattern,
                PreferredFile = PreferredFile,
            };
        }

        public override string ToString()
        {
            return Label + ": " + Folder + @"\" + (SubfolderPattern != null ? SubfolderPattern + @"\" : "") + Pattern;
        }
    }

    /// <summary>
    /// what is known of the running game a report is made for
    /// </summary>
    public sealed class GameReportContext
    {
        private readonly Func<string, string> _expand;

        public GameReportContext(int classId, string exePath, string commandLine, uint processId,
            bool isOOPO = false, Func<string, string> expand = null)
        {
            ClassId = classId;
            ExePath = exePath;
            CommandLine = commandLine;
            ProcessId = processId;
            IsOOPO = isOOPO;
            // Tests or callers may pass their own expansion; otherwise paths are expanded for the
            // interactive user.
            _expand = expand ?? ExpandForInteractiveUser;
            ExeFile = fileNameOf(exePath);
        }

        public int ClassId { get; }

        /// <summary>
        /// the full path
        /// </summary>
        public string ExePath { get; }

        /// <summary>
        /// just the file name of the executable
        /// </summary>
        public string ExeFile { get; }

        /// <summary>
        /// the whole command line, as it was sent
        /// </summary>
        public string CommandLine { get; }

        public uint ProcessId { get; }

        public bool IsOOPO { get; }

        /// <summary>
        /// a path expanded for the interactive user rather than for the account the process runs as
        /// </summary>
        public string Expand(string path)
        {
            // A null or empty path is returned as is, without calling the expansion.
            return string.IsNullOrEmpty(path) ? path : _expand(path);
        }

        /// <summary>
        /// %LOCALAPPDATA% and %APPDATA%, in any case, replaced with the interactive user's folders,
        ///     then the rest of the environment variables expanded
        /// </summary>
        public static string ExpandForInteractiveUser(string path)
        {
            return Environment.ExpandEnvironmentVariables(Replace(Replace(path,
                "%LOCALAPPDATA%", CurrentUserUtils.GetInteractiveUserFolderPath(Environment.SpecialFolder.LocalApplicationData)),
                "%APPDATA%", CurrentUserUtils.GetInteractiveUserFolderPath(Environment.SpecialFolder.ApplicationData)));
        }

        private static string Replace(string path, string variable, string value)
        {
            // Only the first occurrence of each variable is replaced.
            int index = path.IndexOf(variable, StringComparison.OrdinalIgnoreCase);
            // no value means no context to take the variable from - left as written, rather than replaced with nothing
            return index < 0 || string.IsNullOrEmpty(value) ? path : path.Substring(0, index) + value + path.Substring(index + variable.Length);
        }

        private static string fileNameOf(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            try
            {
                string name = Path.GetFileName(path);
                return string.IsNullOrEmpty(name) ? null : name;
            }
            catch (ArgumentException) // invalid path characters - no name
            {
                return null;
            }
        }
    }

    /// <summary>
    /// one file chosen to be attached to a report - where its bytes are, and where it goes in the archive
    /// </summary>
    public sealed class GameReportFile
    {
        public GameReportFile(string sourcePath, string archivePath, long size, DateTime lastWriteUtc, GameReportFiles.Priority priority)
        {
            SourcePath = sourcePath;
            ArchivePath = archivePath;
            Size = size;
            LastWriteUtc = lastWriteUtc;
            FilePriority = priority;
        }

        public string SourcePath { get; }

        public string ArchivePath { get; }

        public long Size { get; }

        public DateTime LastWriteUtc { get; }

        public GameReportFiles.Priority FilePriority { get; }
    }

    /// <summary>
    /// which files go into a report and where they are placed in its archive:
    ///     binaries are never collected, dumps only where allowed, each file within its size limit,
    ///     and the whole report within a byte budget, taken in priority order.
    /// </summary>
    public static class GameReportFiles
    {
        // size limits of a single log file, a single dump, and the whole report
        public const long kMaxLogFileBytes = 10L * 1024 * 1024;
        public const long kMaxDumpFileBytes = 20L * 1024 * 1024;
        public const long kMaxTotalBytes = 80L * 1024 * 1024;

        // folders of the archive
        public const string kAppsFolder = "Apps";
        public const string kGameFolder = "Game";
        public const string kDumpsFolder = "Dumps";

        // files never collected, compared case-insensitively
        private static readonly HashSet<string> kBinaryExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".exe", ".dll", ".sys", ".ocx", ".node", ".pdb", ".msi", ".msix", ".msp", ".appx", ".cab", ".zip",
            ".7z", ".rar", ".gz", ".tgz", ".tar", ".jar", ".pak", ".bin", ".iso", ".vhd", ".vhdx",
        };

        // crash dump files
        private static readonly HashSet<string> kDumpExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".dmp", ".mdmp", ".hdmp",
        };

        /// <summary>
        /// the order in which files are taken into a report
        /// </summary>
        public enum Priority
        {
            ClientLog = 1,
            GameLog = 2,
            ExtensionLog = 3,
            Dump = 4,
        }

        public static bool IsDump(string fileName)
        {
            return kDumpExtensions.Contains(extensionOf(fileName));
        }

        public static bool ShouldCollect(string fileName, long size, bool allowDumps)
        {
            if (string.IsNullOrEmpty(fileName) || size < 0) return false;
            string extension = extensionOf(fileName);
            if (kBinaryExtensions.Contains(extension)) return false;
            // a dump has its own size limit and is taken only where dumps are allowed
            if (kDumpExtensions.Contains(extension)) return allowDumps && size <= kMaxDumpFileBytes;
            return size <= kMaxLogFileBytes;
        }

        public static bool IsTooBig(string fileName, long size, bool allowDumps)
        {
            string extension = extensionOf(fileName);
            // A binary is never "too big", because it is refused before size is considered.
            if (kBinaryExtensions.Contains(extension)) return false;
            // A dump where dumps are not allowed is not reported as too big; it is just not taken.
            return kDumpExtensions.Contains(extension) ? allowDumps && size > kMaxDumpFileBytes : size > kMaxLogFileBytes;
        }

        /// <summary>
        /// the extension of a file name, empty for a name no path can take
        /// </summary>
        private static string extensionOf(string fileName)
        {
            try
            {
                return Path.GetExtension(fileName ?? string.Empty);
            }
            catch (ArgumentException)
            {
                // a name no Windows path can take takes no extension either
                return string.Empty;
            }
        }

        public static string RootPath(string fileName)
        {
            return safeSegment(fileName);
        }

        /// <summary>
        /// the archive path of an app's file, under the Apps folder and the app's name
        /// </summary>
        public static string AppPath(string extensionName, string relativePath)
        {
            return join(kAppsFolder, safeSegment(extensionName), relativePath);
        }

        public static string GamePath(string sourceLabel, string relativePath)
        {
            return join(kGameFolder, safeSegment(sourceLabel), relativePath);
        }

        public static string DumpPath(string sourceLabel, string relativePath)
        {
            return join(kDumpsFolder, safeSegment(sourceLabel), relativePath);
        }

        /// <summary>
        /// a file's path relative to its source's folder - a path not under it is kept under its own file name
        /// </summary>
        public static string RelativeTo(string folder, string filePath)
        {
            string root = normalize(folder).TrimEnd('\\') + "\\";
            string path = normalize(filePath);
            // The trailing separator stops "C:\Game2\a.log" counting as under "C:\Game".
            if (path.StartsWith(root, StringComparison.OrdinalIgnoreCase)) return path.Substring(root.Length);

            int last = path.LastIndexOf('\\');
            return last >= 0 ? path.Substring(last + 1) : path;
        }

        /// <summary>
        /// the folder a file is in, relative to root - "." for a file directly in root, outside it,
        ///     or when either is missing
        /// </summary>
        public static string DirectoryInArchive(string root, string filePath)
        {
            if (string.IsNullOrEmpty(root) || string.IsNullOrEmpty(filePath)) return ".";

            string normalizedRoot = normalize(root).TrimEnd('\\') + "\\";
            string path = normalize(filePath);
            if (!path.StartsWith(normalizedRoot, StringComparison.OrdinalIgnoreCase)) return ".";

            string relative = path.Substring(normalizedRoot.Length);
            int last = relative.LastIndexOf('\\');
            return last >= 0 ? relative.Substring(0, last) : ".";
        }

        /// <summary>
        /// what makes it into a report - files in priority order, newest first within a priority, filled to
        ///     the byte budget. Dedupes by archive path. A file that does not fit is left out and reported
        ///     through skippedForSize.
        /// </summary>
        public static List<GameReportFile> SelectWithinBudget(IEnumerable<GameReportFile> candidates, long budgetBytes, out List<GameReportFile> skippedForSize)
        {
            List<GameReportFile> selected = new List<GameReportFile>();
            skippedForSize = new List<GameReportFile>();
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            long sent = 0;

            // by priority, then newest first
            IEnumerable<GameReportFile> ordered = candidates.Where(file => file != null)
                .OrderBy(file => file.FilePriority).ThenByDescending(file => file.LastWriteUtc);
            foreach (GameReportFile file in ordered)
            {
                // On a repeated archive path only the first file in priority order is kept; later
                // ones are dropped without being reported as skipped.
                if (!seen.Add(file.ArchivePath)) continue;

                // A file too big is skipped, but smaller ones after it can still fit; with a
                // budget of 80 MiB and 75 MiB used, a 10 MiB file is skipped and a 4 MiB one is
                // taken.
                if (sent + file.Size > budgetBytes)
                {
                    skippedForSize.Add(file);
                    continue;
                }

                sent += file.Size;
                selected.Add(file);
            }
            return selected;
        }

        private static string join(string top, string group, string relativePath)
        {
            IEnumerable<string> parts = normalize(relativePath).Split('\\')
                .Where(segment => segment.Length > 0 && segment != "." && segment != "..").Select(safeSegment);
            string path = string.Join("\\", parts);
            // An empty relative path becomes "_", so the archive path never ends in a separator.
            return top + "\\" + group + "\\" + (path.Length == 0 ? "_" : path);
        }

        private static string normalize(string path)
        {
            return (path ?? string.Empty).Replace('/', '\\');
        }

        /// <summary>
        /// a name reduced to something a report archive holds as a folder name - invalid characters only, not spaces
        /// </summary>
        private static string safeSegment(string name)
        {
            if (string.IsNullOrEmpty(name)) return "_";

            foreach (char invalid in Path.GetInvalidFileNameChars())
                name = name.Replace(invalid, '_');

            // Trailing dots are removed because Windows drops them from names, which would make
            // two names point to the same entry.
            name = name.Trim().TrimEnd('.');
            return name.Length == 0 ? "_" : name;
        }
    }
}
