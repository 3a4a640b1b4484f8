/*
 * Stands in for an IODKManager with no add-in handling: queries return empty collections, and
 * install, upgrade and uninstall calls do nothing.
 */
using IxneVia.Client.API;
using System.Collections.Generic;

namespace IxneVia.Client.BL.ODKAdapters
{
    public class DummyODKManager : IODKManager
    {
        /// <summary>
        /// Returns a new empty list on each call, so a caller that adds to it does not change later
        /// results.
        /// </summary>
        public List<ODKAddInVersionData> GetLatestExistingVersions()
        {
            return new List<ODKAddInVersionData>();
        }

        public void InstallAddIn(MarketplaceAddInData marketplaceAddInData, MarketplaceVersionData marketplaceVersionData, string filePath, string checksum, System.Windows.Media.ImageSource bitmapSource)
        {
        }

        public void MarkForUpgrade(string p, string p_2, ODKAddInSettingsVersionData versionData, string md5checksum, string fileName)
        {
        }

        public void UninstallAddIn(string p, bool i_DueToInvalid)
        {
        }

        /// <summary>
        /// Returns an empty array rather than null, so callers can enumerate it without a null
        /// check.
        /// </summary>
        public IEnumerable<RegisteredWidgets> GetAllRegisteredWidgets()
        {
            return new RegisteredWidgets[0];
        }
    }
}
