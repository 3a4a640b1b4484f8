using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils.Logging;
using System.IO;

namespace IxneVia.Client.BL.ODKAdapters
{
    /// <summary>
    /// Locates local storage for extensions.
    /// </summary>
    public class ODKv2Manager
    {
        private readonly static ILogger s_Logger = LogHelper.GetLogger();

        private const string k_LocalExtensionsPath = "Extensions";

        public ODKv2Manager()
        {
        }

        /// <summary>
        /// The extensions folder sits directly under the application data folder.
        /// </summary>
        public static string GetLocalExtensionPath()
        {
            return System.IO.Path.Combine(SettingsManager.IxneviaAppDataFolder, k_LocalExtensionsPath);
        }
    }
}
