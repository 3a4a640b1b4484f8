using System;
using System.IO;
using IxneVia.Client.CommonUtils;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// The store's list of apps and their packages (StoreExtensions.json), kept in the packages
    /// folder. The client's settings keep its last-modified stamp (ODKv2PackageDataFileBL).
    /// </summary>
    internal abstract class ODKv2PackageDataFile : DataFileDownloader
    {
        private const string k_LocalFileName = "StoreExtensions.json";

        public override string FileDescription => "StoreExtensions";

        protected override FileInfo GetLocalCachedFile()
        {
            try
            {
                return new FileInfo(Path.Combine(HelperCommonConfiguration.PackagesCacheFolder, k_LocalFileName));
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Failed to instantiate FileInfo", ex);
                return null;
            }
        }
    }
}
