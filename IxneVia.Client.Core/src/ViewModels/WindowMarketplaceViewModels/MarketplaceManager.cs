/*
 * Carries out install, launch and uninstall requests for marketplace add-ons, treating built-in
 * packages and third-party extensions differently. A built-in package's dock button is found by
 * its data name and it is installed in-process with a simulated preloader. A third-party package's
 * button key is "Extension_" plus its id, and it is downloaded through the extension manager.
 * Handlers attached to dock buttons finish the state change once a button's animation completes,
 * then detach themselves. Outcomes are reported through UpdateInstallState and InstallationError.
 */
using System;
using System.Linq;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.Core.MarketPlaceLegacy;
using Ixnevia.Extensions;
using IxneVia.Client.BL.Framework.Settings;
using System.ServiceModel;
using IxneVia.Client.Core.Controls;
using IxneVia.Client.BL;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Data;
using System.Web;
using System.Windows;
using System.Windows.Threading;
using IxneVia.Client.BL.Managers;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.Windows.Dock;

namespace IxneVia.Client.Core.ViewModels.WindowMarketplaceViewModels
{
    class MarketplaceManager : IMarketplaceManager
    {
        #region Properties
        /// <summary>
        /// Read from the application singleton on each access, never cached.
        /// </summary>
        private DockButtonsManager dockButtonsManager
        {
            get { return ApplicationDataManager.Instance.ApplicationModel.DockButtonsManager; }
        }
        #endregion //Properties

        #region Events
        /// <summary>
        /// Raised after each accepted install or uninstall request, and again when a preloader or
        /// removal animation completes. It carries the package's current state and id.
        /// </summary>
        public event UpdateInstallStateDelegate UpdateInstallState;
        public event EventHandler<InstallationErrorEventArgs> InstallationError;
        #endregion //Events

        public void LaunchAddOn(AddOnViewModel i_AddOnViewModel)
        {
            LaunchAddOn(i_AddOnViewModel.MarketplaceAddOnObject.Package);
        }

        /// <summary>
        /// The button key for a built-in package is Data.Name. For others it is "Extension_" plus
        /// the id, so package id "abc" gives "Extension_abc". The button is scrolled into view and
        /// then receives a simulated click, so the launch goes through the same path as a user
        /// click.
        /// </summary>
        public void LaunchAddOn(MarketplacePackage i_Package)
        {
            ButtonDock dockButton;
            if (i_Package.ExtraInfo.IsBuiltIn)
            {
                dockButton = dockButtonsManager.GetButton(i_Package.Data.Name, false);
            }
            else
            {
                dockButton = dockButtonsManager.GetButton("Extension_" + i_Package.PackageId, false);
            }
            dockButton.BringIntoView();
            dockButton.SimulateClickEvent();
        }

        /// <summary>
        /// A package that is already installed is not reinstalled; it may only be launched.
        /// </summary>
        public void InstallAddOn(AddOnViewModel i_AddOnViewModel)
        {
            MarketplacePackage package = i_AddOnViewModel.MarketplaceAddOnObject.Package;
            if (package.InstallState == eInstallState.Installed)
            {
                handleInstalledAddon(i_AddOnViewModel, package);
            }
            else
            {
                doInstallAddon(i_AddOnViewModel, package);
            }
        }

        /// <summary>
        /// Nothing happens when launching after installation is not requested.
        /// </summary>
        private void handleInstalledAddon(AddOnViewModel i_AddOnViewModel, MarketplacePackage i_Package)
        {
            // Only if launching app after installation is true we do installation earlier and launch an already installed app.
            if (i_AddOnViewModel.LaunchAppAfterInstallation)
            {
                //if the user has installed a new game from the player "catalog" we want to collapse the dock and then expand it
                //for the highlighting of the game to work straight away, without the user having to move the mouse in and out of the dock
                WindowDock windowDock = WindowsManager.Instance.GetWindowInstance<WindowDock>();
                // When the dock is not expanded, it is first set to Regular. A 300 ms timer then
                // sets it to Expanded, and a second 300 ms timer launches the add-on, about 600 ms
                // in total. Each timer stops itself in its Tick handler so that it fires only
                // once.
                if (windowDock.ExpansionState != eDockExpansionState.Expanded)
                {
                    DispatcherTimer collpaseToExpandedTimer = new DispatcherTimer()
                    {
                        Interval = TimeSpan.FromMilliseconds(300)
                    };
                    collpaseToExpandedTimer.Tick += (sender, e) =>
                    {
                        collpaseToExpandedTimer.Stop();
                        windowDock.ExpansionState = eDockExpansionState.Expanded;
                        DispatcherTimer expandedDispatcherTimer = new DispatcherTimer()
                        {
                            Interval = TimeSpan.FromMilliseconds(300)
                        };
                        expandedDispatcherTimer.Tick += (o, args) =>
                        {
                            expandedDispatcherTimer.Stop();
                            LaunchAddOn(i_Package);
                        };
                        expandedDispatcherTimer.Start();
                    };
                    windowDock.ExpansionState = eDockExpansionState.Regular;
                    windowDock.ForceExpandedStateUntilNextMouseIn = true;
                    collpaseToExpandedTimer.Start();
                }
                else
                {
                    LaunchAddOn(i_Package);
                }
            }
        }

        private void doInstallAddon(AddOnViewModel i_AddOnViewModel, MarketplacePackage i_Package)
        {
            // A package with no BestMatchedVersion only raises InstallationError. Its state is
            // left as it was and no UpdateInstallState is raised.
            Boolean isErrorHappenned = (i_Package.BestMatchedVersion == null);
            if (isErrorHappenned)
            {
                fireInstallationErrorEvent(i_Package);
            }
            // prevent multiple-clicks on addon install button
            else if (i_Package.InstallState != eInstallState.Installing && i_Package.InstallState != eInstallState.Removing)
            {
                // A built-in package's state is changed by its own Install call. A third-party
                // package is marked Installing here before the download starts, so the event below
                // reports Installing.
                if (i_Package.ExtraInfo.IsBuiltIn)
                {
                    installBuiltInAddOn(i_AddOnViewModel, i_Package);
                }
                else
                {
                    i_Package.InstallState = eInstallState.Installing;
                    install3rdPartyAddOn(i_AddOnViewModel);
                }

                fireUpdateInstallStateEvent(i_Package.InstallState, i_Package.PackageId);
            }
        }

        /// <summary>
        /// The event arguments are built only when there are subscribers.
        /// </summary>
        private void fireInstallationErrorEvent(MarketplacePackage i_Package)
        {
            if (InstallationError != null)
            {
                InstallationErrorEventArgs installationErrorEventArgs = new InstallationErrorEventArgs()
                {
                    PackageCategory = i_Package.Category,
                    PackageId = i_Package.PackageId,
                    PackageShortTitle = i_Package.ShortTitle,
                    PackageTitle = i_Package.Title
                };
                InstallationError(this, installationErrorEventArgs);
            }
        }

        /// <summary>
        /// The view model is stored on the button so the completion handler can reach the package
        /// and LaunchAppAfterInstallation. The handler subscribed here completes the installation
        /// once the simulated preloader ends.
        /// </summary>
        private void installBuiltInAddOn(AddOnViewModel i_AddOnViewModel, MarketplacePackage i_Package)
        {
            if (i_Package == null)
            {
                throw new ArgumentNullException("i_Package");
            }

            if (i_Package.Data == null)
            {
                throw new Exception("view model package did not have data (was null)");
            }

            ButtonDock button = null;

            i_Package.Install();

            button = dockButtonsManager.GetButton(i_Package.Data.Name, false);
            button.MarketplaceAddOnViewModel = i_AddOnViewModel;
            button.PreloaderSource = eDockButtonPreloaderSource.Simulated;
            button.SimulatedPreloaderAnimationCompleted += button_SimulatedPreloaderAnimationCompleted;
            dockButtonsManager.AddDockButton(button, true, false, true);
        }

        /// <summary>
        /// Language extensions start downloading at once. Other extensions wait until both the
        /// regular and mouse-over icons exist. If either is missing, the download starts from the
        /// BothImagesReady event instead.
        /// </summary>
        private void install3rdPartyAddOn(AddOnViewModel i_AddOnViewModel)
        {
            PackageInfo m_Package = LoginSession.Instance.PackageUpdateDataManager.GetPackageInfo(i_AddOnViewModel.MarketplaceAddOnObject.Package.PackageId);
            if (m_Package != null && m_Package.Type == ExtensionType.Language)
            {
                beginInstall3rdPartyAddOn(i_AddOnViewModel);
                return;
            }

            if (i_AddOnViewModel.MarketplaceAddOnObject.Package.RegularIcon == null ||
                i_AddOnViewModel.MarketplaceAddOnObject.Package.MouseOverIcon == null)
            {
                i_AddOnViewModel.MarketplaceAddOnObject.Package.BothImagesReady += (sender, args) =>
                {
                    beginInstall3rdPartyAddOn(i_AddOnViewModel);
                };
            }
            else
            {
                beginInstall3rdPartyAddOn(i_AddOnViewModel);
            }
            
        }

        private void beginInstall3rdPartyAddOn(AddOnViewModel i_AddOnViewModel)
        {
            // Passes the package id, the StoreApp type, null for the third argument and the
            // package's InstallData.
            AppCenter.Instance.ExtensionManager.DownloadAndInstallExtension(i_AddOnViewModel.MarketplaceAddOnObject.Package.PackageId, IxneVia.BL.Interfaces.Service.AppType.StoreApp, null, installData: i_AddOnViewModel.MarketplaceAddOnObject.Package.InstallData);
        }

        /// <summary>
        /// Runs when a built-in button's simulated preloader ends. The package's extension data is
        /// fetched by Data.PackageId and handed to the ODKv2 manager, which updates the button and
        /// the install state. The resulting state is then reported, and the add-on is launched if
        /// that was requested. The handler unsubscribes last, so a later animation on the same
        /// button does not repeat these steps.
        /// </summary>
        private void button_SimulatedPreloaderAnimationCompleted(object i_Sender, EventArgs i_Args)
        {
            ButtonDock button = (ButtonDock)i_Sender;
            MarketplacePackage package = button.MarketplaceAddOnViewModel.MarketplaceAddOnObject.Package;
            ExtensionData extData = (ExtensionData)AppCenter.Instance.ExtensionManager.GetExtension(package.Data.PackageId).ExtensionData;
            ODKv2ExtensionManager.updateDockButtonAndInstallState(extData, package, button);
            fireUpdateInstallStateEvent(package.InstallState, package.PackageId);
            if (button.MarketplaceAddOnViewModel != null)
            {
                if (button.MarketplaceAddOnViewModel.LaunchAppAfterInstallation)
                {
                    LaunchAddOn(package);
                }
            }
            button.SimulatedPreloaderAnimationCompleted -= button_SimulatedPreloaderAnimationCompleted;
        }

        /// <summary>
        /// Packages that are Installing or Removing are ignored, as in doInstallAddon. For a
        /// third-party package, Removing is set before the removal runs.
        /// </summary>
        public void UninstallAddOn(AddOnViewModel i_AddOnViewModel, MarketplacePackage i_Package)
        {
            // prevent multiple-clicks on addon install button
            if (i_Package.InstallState != eInstallState.Installing && i_Package.InstallState != eInstallState.Removing)
            {
                if (i_Package.ExtraInfo.IsBuiltIn)
                {
                    uninstallBuiltInAddOn(i_AddOnViewModel, i_Package);
                }
                else
                {
                    i_Package.InstallState = eInstallState.Removing;
                    uninstall3rdPartyAddOn(i_AddOnViewModel, i_Package);
                }
                fireUpdateInstallStateEvent(i_Package.InstallState, i_Package.PackageId);
            }
        }

        private void uninstallBuiltInAddOn(AddOnViewModel i_AddOnViewModel, MarketplacePackage i_Package)
        {
            ButtonDock button = null;
            try
            {
                // The removal indication is watched only when at least 6 installed packages
                // exist; the package is uninstalled either way.
                Boolean haveEnoughPackagesForRemovalIndication = LoginSession.Instance.PackageManager.GetInstalledPackagesByOrder().Count >= 6;
                if (haveEnoughPackagesForRemovalIndication)
                {
                    button = dockButtonsManager.GetButton(i_Package.Data.Name, false);
                    button.MarketplaceAddOnViewModel = i_AddOnViewModel;
                    button.RemovingIndicationCompleted += button_RemovingIndicationCompleted;
                }
                // With fewer than 6 installed packages no handler is attached, so MarkAsRemoved
                // and its second UpdateInstallState do not run for this removal. Only the state
                // reported by UninstallAddOn is seen.
                i_Package.Uninstall();
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a new exception whose message records which of the
                // button, package and package data were null. The original exception is kept as
                // the inner exception.
                string errmsg = string.Format("uninstallBuiltInAddOn nullity status:\nis button null:{0}\nis package null:{1}\nis data null:{2}", button == null, i_Package == null, i_Package != null && i_Package.Data == null);
                throw new Exception(errmsg, ex);
            }
        }

        private void uninstall3rdPartyAddOn(AddOnViewModel i_AddOnViewModel, MarketplacePackage package)
        {
            // Same 6-package threshold as for built-ins: below it there is no removal indication
            // (no button is looked up), and the extension is removed at once.
            Boolean haveEnoughPackagesForRemovalIndication = LoginSession.Instance.PackageManager.GetInstalledPackagesByOrder().Count >= 6;
            // Dispatcher.Invoke runs the lambda synchronously on the UI thread, with
            // package.Data.PackageId as uid. If no extension data exists for that id, the method
            // returns and nothing is unregistered. With a button, the extension shows Removing
            // until the removal indication completes and then becomes NotInstalled. Without one,
            // it becomes NotInstalled immediately. In both cases it is unregistered immediately.
            Application.Current.Dispatcher.Invoke(new Action<string>((string uid) =>
            {
                ButtonDock button = haveEnoughPackagesForRemovalIndication ? ApplicationDataManager.Instance.ApplicationModel.DockButtonsManager.GetButton("Extension_" + uid, false) : null;
                ExtensionData ext = LoginSession.Instance.ExtensionDataManager.GetExtension(uid);
                if (ext == null)
                {
                    return;
                }
                if (button != null)
                {
                    ext.InstallState = eInstallState.Removing;
                    button.RemovingIndicationCompleted += (sender, args) =>
                    {
                        ext.InstallState = eInstallState.NotInstalled;
                    };
                }
                else
                {
                    ext.InstallState = eInstallState.NotInstalled;
                }
                if (ext != null)
                {
                    LoginSession.Instance.ExtensionDataManager.UnregisterExtension(ext);
                }
            }),package.Data.PackageId);
        }

        /// <summary>
        /// Marks the package removed and reports its state, but only when a view model is attached.
        /// The unsubscribe sits inside that branch, so a button without a view model keeps the
        /// handler.
        /// </summary>
        private void button_RemovingIndicationCompleted(object i_Sender, EventArgs i_Args)
        {
            ButtonDock button = (ButtonDock)i_Sender;
            if (button.MarketplaceAddOnViewModel != null)
            {
                MarketplacePackage package = button.MarketplaceAddOnViewModel.MarketplaceAddOnObject.Package;
                package.MarkAsRemoved();
                fireUpdateInstallStateEvent(package.InstallState, package.PackageId);
                button.RemovingIndicationCompleted -= button_RemovingIndicationCompleted;
            }
        }

        private void button_RemovingIndicationCompletedFor3rdParty(object i_Sender, EventArgs i_Args)
        {
            ButtonDock button = (ButtonDock)i_Sender;
            MarketplacePackage package = button.MarketplaceAddOnViewModel.MarketplaceAddOnObject.Package;
            package.Uninstall();
            package.MarkAsRemoved();
            fireUpdateInstallStateEvent(package.InstallState, package.PackageId);
            button.RemovingIndicationCompleted -= button_RemovingIndicationCompletedFor3rdParty;
        }

        /// <summary>
        /// Checks for subscribers first, because raising an event with none throws.
        /// </summary>
        private void fireUpdateInstallStateEvent(eInstallState i_InstallState, string i_PackageId)
        {
            if (UpdateInstallState != null)
            {
                UpdateInstallState(i_InstallState, i_PackageId);
            }
        }
    }
}
