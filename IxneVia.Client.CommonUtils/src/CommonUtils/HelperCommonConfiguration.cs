using System;
using System.IO;

namespace IxneVia.Client.CommonUtils
{
    /// <summary>
    /// The client's folders and file names. Per-user data sits in %LOCALAPPDATA%\Ixnevia (logs,
    /// caches, crash dumps), roaming app data in %APPDATA%\Ixnevia, and temp files in a folder of
    /// the user's temp path.
    /// </summary>
    public static class HelperCommonConfiguration
    {
        public const string k_BrowserProcess = "IxneviaBrowser.exe";
        private const string k_ProductFolder = "Ixnevia";

        public static string IxneviaAppDataFolder => IxneviaUpdater.IxneviaInfo.IxneviaLocalApplicationData;

        public static string IxneviaRoamingAppDataFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), k_ProductFolder);

        public static string LogsFolder => Path.Combine(IxneviaAppDataFolder, "Log");

        public static string CrashesFolder => Path.Combine(LogsFolder, "Crashes");

        public static string AppsWindowsCrashDumpFolder => Path.Combine(LogsFolder, "CrashDumps");

        /// <summary>The apps' own logs, a folder per app.</summary>
        public static string AppsLogsFolder => Path.Combine(LogsFolder, "Apps");

        /// <summary>The browser crash handler's reports: a "pid.json" per crash naming its dump.</summary>
        public static string CrashPadFolder => Path.Combine(LogsFolder, "CrashPad");

        public static string PackagesCacheFolder => Path.Combine(IxneviaAppDataFolder, "Extensions");

        public static string IxneviaStoreVersionsFolder => Path.Combine(IxneviaAppDataFolder, "Store");

        public static string ProcessCacheFolder => Path.Combine(IxneviaAppDataFolder, "ProcessCache");

        public static string TempFolder => Path.Combine(Path.GetTempPath(), k_ProductFolder);

        /// <summary>
        /// A new, not yet existing file path under i_Folder (the temp folder when null).
        /// </summary>
        public static string GenerateTempFileName(string i_Folder = null)
        {
            string folder = i_Folder ?? TempFolder;
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Creates and returns a new folder under i_Parent (the temp folder when null), named
        /// i_Name or a fresh unique name.
        /// </summary>
        public static string GenerateTempFolder(string i_Parent = null, string i_Name = null)
        {
            string folder = Path.Combine(i_Parent ?? TempFolder, i_Name ?? Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
