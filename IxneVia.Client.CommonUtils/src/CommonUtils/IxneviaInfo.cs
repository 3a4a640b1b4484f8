using System;
using System.IO;

namespace IxneviaUpdater
{
    /// <summary>
    /// The folders the client is installed to and keeps its data in, as the installer and
    /// updater lay them out.
    /// </summary>
    public static class IxneviaInfo
    {
        private const string k_ProductFolder = "Ixnevia";

        public static string IxneviaLocalApplicationData =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), k_ProductFolder);

        public static string IxneviaCommonApplicationData =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), k_ProductFolder);

        public static string IxneviaCommonProgramFilesX86 =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), k_ProductFolder);

        /// <summary>The icons made for app shortcuts; created when first asked for.</summary>
        public static string IxneviaAppIconsFolder =>
            Directory.CreateDirectory(Path.Combine(IxneviaLocalApplicationData, "AppIcons")).FullName;

        /// <summary>The client's own temp folder; created when first asked for.</summary>
        public static string IxneviaTempFolder =>
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), k_ProductFolder)).FullName;

        public static string IxneviaStartMenuFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), k_ProductFolder);
    }
}
