/*
 * Contract for installing, uninstalling and launching add-ons, with events for install-state
 * changes and installation errors. MarketplacePackageViewModel and DataManager are aliases set by
 * the using directives above.
 */
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.BL.Interfaces.Enums;
using System;
using IxneVia.Client.BL.ODKv2.Managers;
using DataManager = IxneVia.Client.BL.ODKv2.Managers.DataManager;
using MarketplacePackageViewModel = IxneVia.Client.Core.ViewModels.AddOnViewModel;
using IxneVia.Client.Core.ViewModels.WindowMarketplaceViewModels;

namespace IxneVia.Client.Core.MarketPlaceLegacy
{
    /// <summary>
    /// Callback that reports the add-on, the caller's state object and a failure flag; data
    /// defaults to null and can be omitted.
    /// </summary>
    public delegate void MarketplaceAddOnReadyCallback(MarketplacePackageViewModel i_AddOnViewModel, object i_State,
        bool i_Failed, DataManager.InstallPackageData data = null);

    public delegate void UpdateInstallStateDelegate(eInstallState i_InstallState, string i_PackageId);

    public interface IMarketplaceManager
    {
        void InstallAddOn(MarketplacePackageViewModel i_AddOnViewModel);
        void UninstallAddOn(MarketplacePackageViewModel i_AddOnViewModel,
            MarketplacePackage i_Package);
        void LaunchAddOn(MarketplacePackageViewModel i_AddOnViewModel);
        /// <summary>
        /// Launching is overloaded to accept either a view model or a package.
        /// </summary>
        void LaunchAddOn(MarketplacePackage i_Package);
        event UpdateInstallStateDelegate UpdateInstallState;
        event EventHandler<InstallationErrorEventArgs> InstallationError;
    }
}
