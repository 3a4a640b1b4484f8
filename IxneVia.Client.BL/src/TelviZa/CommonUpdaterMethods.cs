using System;
using System.IO;

namespace TelviZa
{
    /// <summary>
    /// Where the client and its updater are installed. The client runs from a folder of its
    /// version inside the install folder; the updater sits in the install folder itself.
    /// </summary>
    public static class CommonUpdaterMethods
    {
        private const string k_UpdaterFileName = "IxneviaUpdater.exe";

        /// <summary>The install folder: the parent of the running client's version folder.</summary>
        public static string GetIxneviaInstallDirectory()
        {
            string clientFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return Path.GetDirectoryName(clientFolder) ?? clientFolder;
        }

        public static string GetUpdaterLocation()
        {
            return Path.Combine(GetIxneviaInstallDirectory(), k_UpdaterFileName);
        }
    }
}
