using System.Collections.Generic;
using IxneVia.Client.API;

namespace IxneVia.Client.BL.ODKAdapters
{
    /// <summary>
    /// Installs, upgrades and removes the older kind of add-ins, and lists what is installed.
    /// </summary>
    public interface IODKManager
    {
        List<ODKAddInVersionData> GetLatestExistingVersions();

        void InstallAddIn(MarketplaceAddInData marketplaceAddInData, MarketplaceVersionData marketplaceVersionData, string filePath, string checksum, System.Windows.Media.ImageSource bitmapSource);

        void MarkForUpgrade(string p, string p_2, ODKAddInSettingsVersionData versionData, string md5checksum, string fileName);

        void UninstallAddIn(string p, bool i_DueToInvalid);

        IEnumerable<RegisteredWidgets> GetAllRegisteredWidgets();
    }
}
