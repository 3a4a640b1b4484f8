/*
 * Records which self-uninstall-only extensions are installed, as a comma-separated UID list in
 * ClientIxneviaInfo.CurrentSession.SelfUninstall. Start must be called once with the
 * ExtensionDataManager. It subscribes to install, load and removal events, clears the list when
 * none of SelfUninstallAppIds is installed, and then adds every user-installed extension. Install
 * and load events append a UID once, and removal filters it out. UIDs that IsSelfUninstallOnly
 * rejects are ignored.
 */
using System;
using System.Linq;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.BL.ODKv2.Managers.DataManager;

namespace IxneVia.Client.BL.Managers
{
    public static class SelfUninstallingExtensionsHandler
    {
        private static readonly ILogger _logger;
        /// <summary>
        /// Set once Register succeeds; a second Start throws in Register, and Start logs the error
        /// and skips the rest.
        /// </summary>
        private static bool _registered;

        static SelfUninstallingExtensionsHandler()
        {
            _logger = LogHelper.GetLogger();
            _registered = false;
        }

        private static void Register(ExtensionDataManager extDataManager)
        {
            if (_registered)
            {
                throw new Exception("Already registered");
            }

            extDataManager.ExtensionInstalled += (s, e) =>
            {
                HandleExtensionInstalled(e.ExtensionData);
            };

            // Loaded is handled like Installed; the duplicate check in HandleExtensionInstalled
            // keeps repeated events from adding a UID twice.
            extDataManager.ExtensionLoaded += (s, e) =>
            {
                HandleExtensionInstalled(e.ExtensionData);
            };

            extDataManager.ExtensionRemoved += (s, e) =>
            {
                HandleExtensionUninstalled(e.ExtensionData);
            };

            _registered = true;
        }
        
        public static void Start(ExtensionDataManager extDataManager)
        {
            try
            {
                if (extDataManager == null)
                {
                    _logger.LogError("DataManager null!");
                    return;
                }

                Register(extDataManager);

                // Clears the stored list only when no self-uninstall app is installed; otherwise
                // the entries are kept and re-added below.
                if (Ixnevia.Extensions.Extensions.SelfUninstallAppIds.All(id => !extDataManager.IsExtensionInstalled(id))
                    && !string.IsNullOrEmpty(ClientIxneviaInfo.CurrentSession.SelfUninstall))
                {
                    // reset registry
                    ClientIxneviaInfo.CurrentSession.SelfUninstall = string.Empty;
                }

                // Fills the list from the extensions installed now, which also covers installs
                // made while no handler was registered.
                foreach (var extData in extDataManager.GetUserInstalledExtensions())
                {
                    HandleExtensionInstalled(extData);
                }
            }
            catch(Exception ex)
            {
                _logger.LogErrorEx("Start error", ex);
            }
        }

        private static void HandleExtensionInstalled(ExtensionData extensionData)
        {
            string uid = extensionData?.UID;
            if (!Ixnevia.Extensions.Extensions.IsSelfUninstallOnly(uid))
            {
                return;
            }

            try
            {
                string[] installHistory;
                string currentInstallHistoryJoinedString =
                    ClientIxneviaInfo.CurrentSession.SelfUninstall;
                if (!string.IsNullOrEmpty(currentInstallHistoryJoinedString))
                {
                    installHistory = currentInstallHistoryJoinedString.Split(',');
                    // This is a substring test on the joined string, not a per-entry match, so a
                    // UID contained in a longer stored UID counts as already present.
                    if (currentInstallHistoryJoinedString.Contains(uid))
                    {
                        return;
                    }

                    // Example: the stored list "a" plus new UID "b" becomes "a,b", while an empty
                    // list becomes just the UID.
                    installHistory = (currentInstallHistoryJoinedString + "," + uid).Split(',');
                }
                else
                {
                    installHistory = new string[] { uid };
                }

                ClientIxneviaInfo.CurrentSession.SelfUninstall = string.Join(",", installHistory);

                _logger.LogInfo($"Self-uninstalling app [{uid}] is installed");
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to add self-uninstalling app to registry", ex);
            }
        }

        private static void HandleExtensionUninstalled(ExtensionData extensionData)
        {
            string uid = extensionData?.UID;
            if (!Ixnevia.Extensions.Extensions.IsSelfUninstallOnly(uid))
            {
                return;
            }

            // Logged before the list changes, so the message appears even if the update below
            // fails.
            _logger.LogInfo($"Self-uninstalling app [{uid}] uninstalled");

            try
            {
                string[] installHistory;
                string currentInstallHistoryJoinedString =
                    ClientIxneviaInfo.CurrentSession.SelfUninstall;
                if (!string.IsNullOrEmpty(currentInstallHistoryJoinedString))
                {
                    // Example: "a,b" without "a" gives "b", and removing the last UID gives an
                    // empty array, which Join turns into an empty string.
                    installHistory = currentInstallHistoryJoinedString.Split(',')
                        .Where(appUid => uid != appUid).ToArray();
                }
                else
                {
                    // An empty list stays empty, because joining a single empty entry gives an
                    // empty string.
                    installHistory = new string[] { string.Empty };
                }

                ClientIxneviaInfo.CurrentSession.SelfUninstall = string.Join(",", installHistory);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to add self-uninstalling app to registry", ex);
            }
        }
    }
}
