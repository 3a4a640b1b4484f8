using System;
using System.Collections.Generic;
using IxneVia.BL.Interfaces.Services;
using IxneVia.Client.API;
using IxneVia.Client.BL.Framework.Settings;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// The user's packages as the general settings keep them (MyPackages), in the order they were
    /// added; each add or removal is saved and reported through InstalledPackageChanged.
    /// </summary>
    public class PackageManager : IPackageManager
    {
        public event EventHandler<InstalledPackageChangedEventArgs> InstalledPackageChanged;

        public event Action<List<string>> InstalledPackagesSet;

        public List<string> GetMyPackages()
        {
            return SettingsBL.StaticGeneral.MyPackages.Value;
        }

        public List<string> GetInstalledPackagesByOrder()
        {
            return new List<string>(GetMyPackages());
        }

        public bool IsInstalled(MarketplaceAddInData i_Data)
        {
            return GetMyPackages().Contains(i_Data.PackageId);
        }

        public void AddNewInstalledPackage(string i_PackageId, eInstallPackageSource i_Source)
        {
            if (GetMyPackages().Contains(i_PackageId))
                return;

            GetMyPackages().Add(i_PackageId);
            onChanged(i_PackageId, eInstallPackageOperation.Installed, i_Source);
        }

        public void DeleteInstalledPackage(string i_PackageId, eInstallPackageSource i_Source)
        {
            if (GetMyPackages().Remove(i_PackageId))
                onChanged(i_PackageId, eInstallPackageOperation.Removed, i_Source);
        }

        /// <summary>The app the installer bundled, as the install parameters stored it.</summary>
        public string GetBundledExtension()
        {
            return LoginSession.Instance.SettingsManager.GenericSettings.Get(GenericSettingKeys.SelectedExtension);
        }

        private void onChanged(string i_PackageId, eInstallPackageOperation i_Operation, eInstallPackageSource i_Source)
        {
            SettingsBL.StaticGeneral.SaveAsync();
            InstalledPackageChanged?.Invoke(this, new InstalledPackageChangedEventArgs { PackageId = i_PackageId, Operation = i_Operation, Source = i_Source });
        }
    }
}
