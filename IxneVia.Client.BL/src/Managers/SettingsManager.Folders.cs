using System;
using System.IO;
using IxneVia.Client.CommonUtils;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// The client's data folders. Per-user data sits under the local application data folder of
    /// the product (HelperCommonConfiguration); callers create a folder before they write to it.
    /// </summary>
    public partial class SettingsManager
    {
        public static string IxneviaAppDataFolder => HelperCommonConfiguration.IxneviaAppDataFolder;

        /// <summary>The user's roaming application data folder (not the product's own).</summary>
        public static string ApplicationDataFolder => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        public static string IxneviaSettingsFolder => Path.Combine(IxneviaAppDataFolder, "Settings");

        public static string AlbumArtCacheFolder => Path.Combine(IxneviaAppDataFolder, "AlbumArtCache");

        public static string BrowserIconCacheFolder => Path.Combine(IxneviaAppDataFolder, "BrowserIconCache");

        public static string IxneviaAvatarCacheFolder => Path.Combine(IxneviaAppDataFolder, "AvatarCache");

        public static string IxneviaTempFolder => HelperCommonConfiguration.TempFolder;
    }
}
