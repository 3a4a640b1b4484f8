using System.Collections.Generic;

namespace IxneVia.Client.BL.ODKAdapters
{
    /// <summary>
    /// State carried through one update pass: the context to marshal onto, the installed versions,
    /// and the packages to update or remove.
    /// </summary>
    internal class UpdateProcess
    {
        #region Vars
        /// <summary>
        /// Context that we need to occur on.
        /// </summary>
        public System.Threading.SynchronizationContext SyncContext { get; set; }

        /// <summary>
        /// The versions available on the user device.
        /// </summary>
        public List<ODKAddInVersionData> LatestVersions { get; set; }

        /// <summary>
        /// The AddIns we shall update.
        /// </summary>
        public MarketplacePackage[] PackagesToUpdate { get; set; }

        /// <summary>
        /// The AddIns we shall remove.
        /// </summary>
        public MarketplacePackage[] PackagesToRemove { get; set; }
        #endregion
    }
}
