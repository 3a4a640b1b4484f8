/*
 * Keeps an add/remove-programs uninstaller entry for each packed App or Background extension,
 * driven by extension lifecycle events. Installing or enabling an extension adds an entry, and
 * disabling or removing it deletes the entry. Loaded extensions are checked against the existing
 * entries. The actual work runs on Task.Run. The _sync lock serializes each check-then-act on an
 * uninstaller key, so concurrent adds and removes for the same app do not interleave.
 */
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.ODKv2.Managers.DataManager;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using System;
using System.IO;
using System.Threading.Tasks;

namespace IxneVia.Client.BL.Managers
{
    public class AppUninstallerManager
    {
        /// <summary>
        /// Guards every read-then-write of uninstaller keys made from background tasks.
        /// </summary>
        private object _sync = new object();

        public void Initialize()
        {
            LoginSession.Instance.ExtensionDataManager.ExtensionInstalled += OnExtensionInstalled;
            LoginSession.Instance.ExtensionDataManager.ExtensionRemoved += OnExtensionRemoved;
            LoginSession.Instance.ExtensionDataManager.ExtensionEnabled += OnExtensionEnabled;
            LoginSession.Instance.ExtensionDataManager.ExtensionLoaded += OnExtensionLoaded;
            LoginSession.Instance.ExtensionDataManager.Loaded += ExtensionDataManager_Loaded;
        }

        private void ExtensionDataManager_Loaded(object sender, EventArgs e)
        {
            // One-shot handler. It detaches itself and the per-extension load handler, then sweeps
            // all enabled apps once. After this, individual ExtensionLoaded events are no longer
            // checked. Errors, including a sender of another type, are swallowed.
            try
            {
                (sender as ExtensionDataManager).Loaded -= ExtensionDataManager_Loaded;
                (sender as ExtensionDataManager).ExtensionLoaded -= OnExtensionLoaded;

                foreach (var ext in (sender as ExtensionDataManager).GetExtensions())
                {
                    // The sweep covers only enabled apps. Background extensions are not revisited
                    // here.
                    if (ext.Type == Ixnevia.Extensions.ExtensionType.App && ext.IsEnabled)
                    {
                        CheckLoadedExtension(ext);
                    }
                }
            }
            catch { }
        }

        private void OnExtensionLoaded(object sender, ExtensionLoadedEventArgs e)
        {
            CheckLoadedExtension(e.ExtensionData);
        }

        private void CheckLoadedExtension(ExtensionData ext)
        {
            try
            {
                if (!ShouldAddUninstaller(ext))
                {
                    return;
                }

                // Validation runs off the event thread. It reconciles rather than always adding.
                Task.Run(() => ValidateApp(ext));
            }
            catch { }
        }

        private void OnExtensionInstalled(object sender, ExtensionInstalledEventArgs e)
        {
            ExtensionAdded(e.ExtensionData);
        }

        private void ExtensionAdded(ExtensionData ext)
        {
            if (ext == null)
            {
                return;
            }

            if (!ShouldAddUninstaller(ext))
            {
                return;
            }

            Task.Run(() => AddOrUpdateAppUninstaller(ext));
        }

        private void OnExtensionEnabled(object sender, ExtensionEnbaledEventArgs e)
        {
            // Disabling is treated like removal, and re-enabling like a fresh install.
            if (!e.Enabled)
            {
                RemoveExtension(e.ExtensionData);
            }
            else
            {
                ExtensionAdded(e.ExtensionData);
            }
        }

        private void OnExtensionRemoved(object sender, ExtensionRemovedEventArgs e)
        {
            RemoveExtension(e.ExtensionData);
        }

        private void RemoveExtension(ExtensionData ext)
        {
            if (ext == null)
            {
                return;
            }

            // Unlike ShouldAddUninstaller, the flags are not checked here. An entry is removed
            // even if the extension is now flagged not to have one.
            if (ext.Type != Ixnevia.Extensions.ExtensionType.App &&
                ext.Type != Ixnevia.Extensions.ExtensionType.Background)
            {
                return;
            }

            if (ext.IsUnpacked)
            {
                return;
            }

            Task.Run(() => RemoveExtensionUninsaller(ext.UID));
        }

        private static ILogger s_Logger = LogHelper.GetLogger();

        private void RemoveExtensionUninsaller(string uid)
        {
            try
            {
                lock (_sync)
                {
                    // A missing key means nothing to remove. The check and the removal share the
                    // lock.
                    if (!AppUninstallHelper.AppHasUninsallerKey(uid))
                    {
                        return;
                    }
                    AppUninstallHelper.RemoveAppUninsaller(uid);
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx($"Fail to remove app '{uid}' uninstaller for add / remove program ", ex);
            }
        }

        private void ValidateApp(ExtensionData extension)
        {
            try
            {
                // An existing entry is removed if the app is disabled and otherwise left as is,
                // with no version refresh. A missing entry is created only for enabled apps.
                if (AppUninstallHelper.AppHasUninsallerKey(extension.UID))
                {
                    if (!extension.IsEnabled)
                    {
                        RemoveExtensionUninsaller(extension.UID);
                    }
                    return;
                }

                if (!extension.IsEnabled)
                {
                    return;
                }

                AddOrUpdateAppUninstaller(extension);
            }
            catch { }
        }

        private void AddOrUpdateAppUninstaller(ExtensionData extension)
        {
            try
            {
                lock (_sync)
                {
                    // Rechecked inside the lock because the extension may have changed between
                    // scheduling and running.
                    if (!ShouldAddUninstaller(extension))
                    {
                        s_Logger.LogWarning("skipping creating App uninstaller: " + extension.UID);
                        return;
                    }

                    string fullIconPath = Path.Combine(extension.Metadata.LauncherIcon.A, extension.Metadata.LauncherIcon.B);
                    // The entry needs the launcher icon file on disk. Without it, nothing is
                    // created and a warning is logged.
                    if (!File.Exists(fullIconPath))
                    {
                        s_Logger.LogWarning("Can't creating App '" + extension.UID + "' uninstaller: icon path doesn't exists '" + fullIconPath + "'");
                        return;
                    }

                    AppUninstallHelper.CreateOrUpdateAppUninstaller(extension.UID, extension.DisplayName, extension.Metadata.Version, fullIconPath);
                    s_Logger.LogInfo($"Create or update app '{extension.UID} uninstaller [version:{extension.Metadata.Version}]");
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Failed to add or update app uninstaller: " + extension.UID, ex);
            }
        }

        /// <summary>
        /// Returns true only for a packed App or Background extension with metadata and a launcher
        /// icon, where neither the uninstaller nor the dock button is disabled.
        /// </summary>
        public bool ShouldAddUninstaller(ExtensionData extension)
        {
            if (extension == null || extension.Metadata == null)
            {
                return false;
            }

            if ((extension.Type != Ixnevia.Extensions.ExtensionType.App &&
                extension.Type != Ixnevia.Extensions.ExtensionType.Background))
            {
                return false;
            }

            if (extension.IsUnpacked)
            {
                return false;
            }

            if (extension.DisableAddToUninstaller)
            {
                return false;
            }

            if (extension.DisableDockbutton)
            {
                return false;
            }

            return extension.Metadata.LauncherIcon != null;
        }
    }
}
