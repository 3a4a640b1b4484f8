using System;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>The store's package data: which version of each app the store offers, kept up to date.</summary>
    public interface IODKv2PackageUpdateDataManager
    {
        event EventHandler PackageInfoUpdated;

        PackagesInfo PackagesInfo { get; }

        bool IsDownloadingUpdateInfo { get; }

        /// <summary>Downloads the packages' single files (icons, images, app packages).</summary>
        ODKv2PackageDownloadHelper PackageDownloadHelper { get; }

        /// <summary>Starts the periodic update of the package data.</summary>
        void Run();

        PackageInfo GetPackageInfo(string i_PackageID, bool onlyCheck = false, bool i_IncludeBuiltIn = false);

        bool UpdateSync(bool onlyCheck = false, bool i_ForceUpdate = true);

        void UpdateAsync(Action<bool> i_Callback);

        /// <summary>Downloads and checks a package's files; the folder that holds them, or null.</summary>
        string UpdatePackage(PackageInfo i_PackageInfo);
    }
}
