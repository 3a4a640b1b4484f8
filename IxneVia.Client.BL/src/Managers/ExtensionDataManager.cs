using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixnevia.Extensions;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL.ODKv2.Managers.DataManager
{
    /// <summary>
    /// The installed apps' data manager (ODKv2ExtensionDataManager) under the name its older
    /// callers use; it is the one the session holds. It adds what the client core asks of it:
    /// an app's files, installing a package file, and installing a default app from the store.
    /// </summary>
    public class ExtensionDataManager : ODKv2ExtensionDataManager, IExtensionDataService
    {
        private static readonly ILogger s_Log = LogHelper.GetLogger();

        public ExtensionDataManager()
        {
            ExtensionInstalled += (s, e) => ExtensionEvent?.Invoke(this, new ExtensionDataEvent(e.ExtensionData, ExtensionDataEventType.Installed));
            ExtensionRemoved += (s, e) => ExtensionEvent?.Invoke(this, new ExtensionDataEvent(e.ExtensionData, ExtensionDataEventType.Removed));
        }

        /// <summary>Raised, for the apps' API, when an app was installed or removed.</summary>
        public event EventHandler<ExtensionDataEvent> ExtensionEvent;

        IExtensionData[] IExtensionDataService.GetUserInstalledExtensions() => GetUserInstalledExtensions().ToArray<IExtensionData>();

        IExtensionData[] IExtensionDataService.GetAllExtensions() => GetExtensions();

        /// <summary>True once the installed apps have been loaded at start-up.</summary>
        public bool IsLoaded { get; private set; }

        /// <summary>Raised once the installed apps have been loaded at start-up.</summary>
        public event EventHandler Loaded;

        /// <summary>Raised when the user enabled or disabled an app.</summary>
        public event EventHandler<ExtensionEnbaledEventArgs> ExtensionEnabled;

        /// <summary>Tells the listeners that the app was enabled or disabled (its IsEnabled already set).</summary>
        public void NotifyExtensionEnabled(ExtensionData i_ExtensionData, bool i_Enabled)
        {
            ExtensionEnabled?.Invoke(this, new ExtensionEnbaledEventArgs(i_ExtensionData, i_Enabled));
        }

        /// <summary>
        /// Enables or disables the app: its state, its entry in the installed apps' settings
        /// (an app loaded from a folder for this run has none), then the listeners.
        /// </summary>
        public void EnableExtension(ExtensionData i_Extension, bool i_Enable)
        {
            if (i_Extension == null)
            {
                return;
            }

            i_Extension.IsEnabled = i_Enable;
            var installed = SettingsBL.StaticODK.InstalledExtensions.Value.Find(x => x.UID == i_Extension.UID);
            var unpacked = SettingsBL.StaticODK.InstalledUnpackedExtensions.Value.Find(x => x.Path == i_Extension.PathOnDisk);
            if (installed != null || unpacked != null)
            {
                if (installed != null)
                {
                    installed.IsDisabled = !i_Enable;
                }
                if (unpacked != null)
                {
                    unpacked.IsDisabled = !i_Enable;
                }
                SettingsBL.StaticODK.SaveAsync();
            }

            NotifyExtensionEnabled(i_Extension, i_Enable);
        }

        /// <summary>
        /// Loads the app as LoadExtension does; when i_Register, registers it instead, so it is
        /// also kept in the installed apps' settings.
        /// </summary>
        public bool LoadExtension(ExtensionData i_Extension, bool i_Silently, bool i_IgnoreVersion, bool i_Register)
        {
            return i_Register ? RegisterExtension(i_Extension) : LoadExtension(i_Extension, i_Silently, i_IgnoreVersion);
        }

        /// <summary>Loads the installed apps, then marks them loaded and raises Loaded.</summary>
        public void LoadInstalledExtensions()
        {
            LoadExtensions();
            IsLoaded = true;
            Loaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The installed apps the user installed: not the built-in ones nor the store.</summary>
        public IEnumerable<ExtensionData> GetUserInstalledExtensions()
        {
            return GetExtensions().Where(ext => ext.IsInstalled && ext.Type != ExtensionType.BuiltIn && ext.Type != ExtensionType.Store).ToList();
        }

        /// <summary>The apps that come from the store: all but the built-in ones.</summary>
        public IEnumerable<ExtensionData> GetStoreExtensions()
        {
            return GetExtensions().Where(ext => ext.Type != ExtensionType.BuiltIn).ToList();
        }

        /// <summary>Logs an app's failed install and tells the user; the message may be null.</summary>
        public static void ShowGeneralError(string i_Message)
        {
            s_Log.LogError("App install failed: " + i_Message);
            System.Windows.MessageBox.Show(i_Message ?? "The app could not be installed.", "IxneVia");
        }

        public bool IsExtensionInstalled(string i_UID)
        {
            return GetExtension(i_UID)?.IsInstalled == true;
        }

        /// <summary>The folder the apps are installed to.</summary>
        public static string GetLocalExtensionPath()
        {
            return ODKv2Manager.GetLocalExtensionPath();
        }

        /// <summary>
        /// The full path of a file of an installed app, given relative to the app's folder; null
        /// when the app is not installed, or the file is not there or lies outside the app's folder.
        /// </summary>
        public string GetExtensionResourcePath(string i_UID, string i_Path)
        {
            string folder = GetExtension(i_UID)?.PathOnDisk;
            if (string.IsNullOrEmpty(folder) || i_Path == null)
            {
                return null;
            }

            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string filePath = Path.GetFullPath(Path.Combine(root, i_Path.TrimStart('/', '\\')));
            if (!filePath.StartsWith(root, StringComparison.OrdinalIgnoreCase) || !File.Exists(filePath))
            {
                return null;
            }
            return filePath;
        }

        /// <summary>
        /// Installs the app package file (OPK) at the path and registers the app, enabled as
        /// DownloadAndInstallPackageAsync enables the apps it installs; its id on success.
        /// </summary>
        public bool InstallAndRegisterExtension(string i_PackagePath, bool i_SkipUIDTest, out string o_UID)
        {
            o_UID = null;
            ExtensionData extension = InstallExtensionFromPath(i_PackagePath, i_SkipUIDTest);
            if (extension == null)
            {
                return false;
            }
            extension.IsEnabled = true;
            if (!RegisterExtension(extension))
            {
                return false;
            }
            o_UID = extension.UID;
            return true;
        }

        /// <summary>
        /// Installs the app from the store's packages when it is not installed. Returns whether
        /// the app is installed now.
        /// </summary>
        public bool EnsureDefaultExtensionInstalled(string i_UID)
        {
            if (GetExtension(i_UID) != null)
            {
                return true;
            }

            PackageInfo package = LoginSession.Instance.PackageUpdateDataManager.GetPackageInfo(i_UID);
            string folder = package == null ? null : LoginSession.Instance.PackageUpdateDataManager.UpdatePackage(package);
            if (folder == null)
            {
                s_Log.LogError("Default app " + i_UID + " could not be downloaded");
                return false;
            }

            foreach (string packageFile in Directory.GetFiles(folder))
            {
                if (InstallAndRegisterExtension(packageFile, false, out string uid) && uid == i_UID)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
