using System;
using System.Collections.Generic;

namespace IxneVia.BL.Interfaces.Services
{
    public enum eInstallPackageSource
    {
        /// <summary>
        /// None is zero, so it is what an uninitialized value reads as.
        /// </summary>
        None = 0,
        Marketplace,
        ODKDirect,
        Prebundled,
        /// <summary>
        /// The name marks this as a value still open to decision, so take care before relying on
        /// it.
        /// </summary>
        ODK_TODO_CONSIDER_ABOUT_UPDATES,
        FromWeb = 5
    }

    public enum eInstallPackageOperation
    {
        Installed = 0,
        Removed,
        Uninstall = Removed
    }

    public interface IPackageManager
    {
                /// <summary>
        /// Fired after a package has been installed or removed
        /// </summary>
        event EventHandler<InstalledPackageChangedEventArgs> InstalledPackageChanged;

        /// <summary>
        /// Fired after a we have the package installation state information
        /// </summary>
        event Action<List<string>> InstalledPackagesSet;

        /// <summary>
        /// Get a list of installed packages by the order it should be loaded when Ixnevia starts
        /// </summary>
        /// <returns>List of package, ordered</returns>
        List<string> GetInstalledPackagesByOrder();
    }
}
