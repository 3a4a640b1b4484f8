/*
 * Event data carrying a package's ID, title, short title and category to handlers of installation
 * error events.
 */
using System;

namespace IxneVia.Client.Core.ViewModels.WindowMarketplaceViewModels
{
    public class InstallationErrorEventArgs : EventArgs
    {
        public string PackageId { get; set; }
        public string PackageTitle { get; set; }
        public string PackageShortTitle { get; set; }
        public string PackageCategory { get; set; }
    }
}
