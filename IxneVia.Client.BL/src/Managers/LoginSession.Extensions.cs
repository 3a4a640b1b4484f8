using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKv2.Managers.DataManager;

namespace IxneVia.Client.BL
{
    /// <summary>
    /// The session's apps: the store's package data and the installed apps, which are loaded at
    /// start-up before OnExtensionDataManagerReady is raised, and the apps' desktop shortcuts and
    /// entries in Windows' installed programs, which follow the apps from their first load, as
    /// does the install record of the apps that only uninstall themselves.
    /// </summary>
    public partial class LoginSession
    {
        public ODKv2PackageUpdateDataManager PackageUpdateDataManager { get; private set; }

        public ExtensionDataManager ExtensionDataManager { get; private set; }

        public PackageManager PackageManager { get; private set; }

        public AppShortcutManager AppShortcutManager { get; private set; }

        public AppUninstallerManager AppUninstallerManager { get; private set; }

        partial void CreateExtensionManagers()
        {
            PackageUpdateDataManager = new ODKv2PackageUpdateDataManager();
            ExtensionDataManager = new ExtensionDataManager();
            PackageManager = new PackageManager();
            AppShortcutManager = new AppShortcutManager();
            AppUninstallerManager = new AppUninstallerManager();
        }

        partial void StartExtensionManagers()
        {
            ExtensionDataManager.Initialize();
            AppShortcutManager.Initialize();
            AppUninstallerManager.Initialize();
            ExtensionDataManager.LoadInstalledExtensions();
            SelfUninstallingExtensionsHandler.Start(ExtensionDataManager);
            PackageUpdateDataManager.Run();
        }
    }
}
