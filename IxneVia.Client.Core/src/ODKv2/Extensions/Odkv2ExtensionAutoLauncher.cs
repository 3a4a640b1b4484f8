using Ixnevia.Extensions;
using Ixnevia.Login;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.API;
using IxneVia.Client.BL;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKv2.Managers.DataManager;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.Core.Managers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxneVia.Client.Core.ODKv2.Extensions
{
    /// <summary>
    /// This is an internal helper class that can be used by other components that install extensions so that 
    /// on successful installation this component can auto launch the extension.
    /// 
    /// Main issue that it takes care is double-install. This can be results of repair/restore or launch extension even tho it already exist
    /// For any of these cases, the main installation flow can fail, this component gives us a way to auto launch extension on success manner
    /// whatever the scenario that this installation occurred
    /// </summary>
    internal static class Odkv2ExtensionAutoLauncher
    {
        /// <summary>
        /// The data manager is read from the login session once, when this class is first used, and
        /// is not read again later.
        /// </summary>
        private static readonly ILogger _logger = LogHelper.GetLogger();
        private static ExtensionDataManager _manager = LoginSession.Instance.ExtensionDataManager;
        /// <summary>
        /// Only these install sources trigger an auto launch. Any other source, or a null
        /// installData, does nothing.
        /// </summary>
        private static readonly List<AppInstallationSource> _autoLaunchSources = new List<AppInstallationSource>() { 
            AppInstallationSource.Launch, AppInstallationSource.Restore, 
            AppInstallationSource.Repair, AppInstallationSource.SlientPatch };

        /// <summary>
        /// Returns true when a launch was done or scheduled. It returns false if auto launch is
        /// turned off, the source does not qualify, the extension is unknown, or it is in any state
        /// other than installed or installing.
        /// </summary>
        internal static bool AutoLaunchInstalledApp(string extensionId, InstallPackageData installData)
        {
            // A missing system parameter counts as disabled.
            if (!LoginSession.Instance.GetSystemParam(eSystemParamTypeBool.AutoLaunchEnabled).GetValueOrDefault() || !ShouldAutoLaunchExtension(extensionId, installData))
            {
                return false;
            }
            var extensionData = _manager.GetExtension(extensionId);
            if (extensionData == null) { return false; }
            if (extensionData.IsInstalled)
            {
                PerformAutoLaunch(extensionId, installData);
                return true;
            }
            if (extensionData.InstallState == eInstallState.Installing)
            {
                PerformAutoLaunchOnceLoaded(extensionId, installData);
                return true;
            }
            return false;
        }

        private static void PerformAutoLaunch(string extensionId, InstallPackageData installData)
        {
            _logger.LogInfo($"AutoLaunchInstalledApp: Auto launching" + 
                $" {extensionId} after installation from {installData?.Source}");
            Managers.AppCenter.Instance.ExtensionManager
                .LaunchApp(extensionId, new LaunchAppParameters() 
                { Origin = LaunchAppParameters.OriginCaller.AfterInstall }, true);
        }

        /// <summary>
        /// Waits for the ExtensionLoaded event of this extension, launches it once, and then
        /// unsubscribes. If loading never succeeds, the handler stays subscribed.
        /// </summary>
        private static void PerformAutoLaunchOnceLoaded(string extensionId, InstallPackageData installData)
        {
            // The handler is declared before it is assigned so the lambda can refer to itself when
            // it unsubscribes.
            EventHandler<ExtensionLoadedEventArgs> onExtensionLoaded = null;
            onExtensionLoaded = (sender, e) =>
            {
                if(e.ExtensionData.UID != extensionId) { return; }
                PerformAutoLaunch(extensionId, installData);
                _manager.ExtensionLoaded -= onExtensionLoaded;
            };
            _manager.ExtensionLoaded += onExtensionLoaded;
        }

        private static bool ShouldAutoLaunchExtension(string extensionId, InstallPackageData installData)
        {
            return _autoLaunchSources.Any(source => installData?.Source == source);
        }
    }
}
