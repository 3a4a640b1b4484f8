/*
 * Keeps desktop and start-menu shortcuts for installed apps in step with extension events from the
 * login session's extension data manager. Initialize must run first: it builds the two id sets
 * that every handler and public method reads, then subscribes to install, load and remove events.
 * An install is forwarded into the load path. On load, an app queued through
 * EntitleAppToDesktopShortcutAfterInstalledIfPossible gets both shortcuts, and an app already
 * tracked gets its desktop shortcut rebuilt. On removal, both shortcuts are deleted. Listeners
 * learn of desktop changes through the two events.
 */
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.ODKv2.Managers.DataManager;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace IxneVia.Client.BL.Managers
{
    public class AppShortcutManager
    {
        /// <summary>
        /// Raised after each successful desktop shortcut creation, including a rebuild for an app
        /// that was already tracked. DesktopShortcutRemoved fires only when a tracked id is
        /// dropped.
        /// </summary>
        public event DesktopShortcutChangedDelegate DesktopShortcutAdded;
        public event DesktopShortcutChangedDelegate DesktopShortcutRemoved;

        /// <summary>
        /// App ids this manager treats as having a desktop shortcut. It is null until Initialize
        /// runs, so calling any instance method that reads it before then throws.
        /// </summary>
        private HashSet<string> m_CurrentAppsWithDesktopShortcuts;
        /// <summary>
        /// App ids waiting for their first load event. Each entry is consumed by that event, so
        /// both shortcuts are created once per request.
        /// </summary>
        private HashSet<string> m_PendingAppsToAddDesktopShortcutsAfterInstalled;
        private static ILogger s_Logger = LogHelper.GetLogger();

        /// <summary>
        /// The order matters. Both sets exist before the event handlers are attached, so a handler
        /// never sees a null set.
        /// </summary>
        public void Initialize()
        {
            m_PendingAppsToAddDesktopShortcutsAfterInstalled = new HashSet<string>();

            AppShortcutHelper.CleanRegistryOfMissingShortcuts();
            InitCurrentAppsWithDesktopShortcuts();

            LoginSession.Instance.ExtensionDataManager.ExtensionInstalled += ExtensionDataManager_ExtensionInstalled;
            LoginSession.Instance.ExtensionDataManager.ExtensionLoaded += ExtensionDataManager_ExtensionLoaded;
            LoginSession.Instance.ExtensionDataManager.ExtensionRemoved += ExtensionDataManager_ExtensionRemoved;
        }

        public void EntitleAppToDesktopShortcutAfterInstalledIfPossible(string i_AppId)
        {
            // A repeated id is simply ignored by the set. Eligibility is not checked here but
            // later, when the extension loads.
            m_PendingAppsToAddDesktopShortcutsAfterInstalled.Add(i_AppId);
        }

        private void ExtensionDataManager_ExtensionInstalled(object sender, ExtensionInstalledEventArgs e)
        {
            // Only apps are handled. Other extension types raise no shortcut work on install.
            if (e.ExtensionData.Type != Ixnevia.Extensions.ExtensionType.App)
            {
                return;
            }

            // An install is turned into a load event, with isNew set to the inverse of IsUpdate,
            // so install and load share one code path.
            ExtensionDataManager_ExtensionLoaded(sender, new ExtensionLoadedEventArgs(e.ExtensionData, isUpate: false, isNew: !e.IsUpdate));
        }

        private void ExtensionDataManager_ExtensionLoaded(object sender, ExtensionLoadedEventArgs e)
        {
            try
            {
                // Remove both tests whether the id was pending and consumes it in one step. A
                // later load of the same app then falls through to the tracked-shortcut branch.
                if (m_PendingAppsToAddDesktopShortcutsAfterInstalled.Remove(e.ExtensionData.UID))
                {
                    TryCreateDesktopShortcutForApp(e.ExtensionData);
                    TryCreateStartMenuShortcutForAppIfIconProvided(e.ExtensionData);
                }
                else if (m_CurrentAppsWithDesktopShortcuts.Contains(e.ExtensionData.UID))
                {
                    // An app that already had a desktop shortcut gets it recreated on each load.
                    // This also raises DesktopShortcutAdded again.
                    TryCreateDesktopShortcutForApp(e.ExtensionData);
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx($"installed app shortcut manager error: {e.ExtensionData.UID}", ex);
            }
        }

        private void ExtensionDataManager_ExtensionRemoved(object sender, ExtensionRemovedEventArgs e)
        {
            // The desktop shortcut is deleted only if tracked. The start-menu path is rebuilt from
            // the display name, so it matches only if the name is unchanged since creation.
            DeleteDesktopShortcutForAppIfExists(e.ExtensionData.UID);
            TryDeleteStartMenuShortcutForApp(GetBestShotcutName(e.ExtensionData));
        }

        private void InitCurrentAppsWithDesktopShortcuts()
        {
            try
            {
                string[] appsWithShortcuts = AppShortcutHelper.GetCurrentShortcutAppIds();
                m_CurrentAppsWithDesktopShortcuts = new HashSet<string>(appsWithShortcuts);
            }
            catch (Exception ex)
            {
                // On failure the set falls back to empty rather than null, so later Contains, Add
                // and Remove calls still work.
                m_CurrentAppsWithDesktopShortcuts = new HashSet<string>();
                s_Logger.LogErrorEx("Init shortcuts error", ex);
            }
        }

        public void TryModifyExistingShortcutOrCreateNew(string i_AppId)
        {
            ExtensionData extensionData = LoginSession.Instance.ExtensionDataManager.GetExtension(i_AppId);
            if (extensionData == null)
            {
                return;
            }

            // Renames the existing shortcut file to the current display name and records its new
            // location.
            string exsistingShortcutPath = ApplicationShortcutAddRemoveHelper.GetApplicationShortCutPath(i_AppId);
            try
            {
                string fileDirectory = Path.GetDirectoryName(exsistingShortcutPath);
                // The variable ends up holding a full file path. Characters invalid in file names
                // split the name, and the pieces are joined with underscores. For example,
                // "My:App" with a ".lnk" existing path becomes "My_App.lnk" in the same directory.
                fileDirectory = fileDirectory + @"\" + String.Join("_", extensionData.DisplayName.Split(Path.GetInvalidFileNameChars())) + Path.GetExtension(exsistingShortcutPath);
                File.Move(exsistingShortcutPath, fileDirectory);
                ApplicationShortcutAddRemoveHelper.AddOrUpdateApplicationShortcutLocation(i_AppId, fileDirectory);
            }
            catch
            {
                // Any failure, such as an unknown or missing path, abandons the rename silently.
                return;
            }
            finally
            {
                // This runs whether the rename succeeded or not, so a desktop shortcut creation is
                // always attempted for a known extension.
                TryCreateDesktopShortcutForApp(extensionData);
            }
        }

        public bool TryCreateDesktopShortcutForApp(string i_AppId)
        {
            ExtensionData extensionData = LoginSession.Instance.ExtensionDataManager.GetExtension(i_AppId);
            if (extensionData == null)
            {
                return false;
            }

            return TryCreateDesktopShortcutForApp(extensionData);
        }

        private bool TryCreateDesktopShortcutForApp(ExtensionData ext)
        {
            // Apps lacking metadata, a launcher icon, or with the dock button disabled get no
            // shortcut.
            if (!CheckCanHaveShortcutForApp(ext))
            {
                return false;
            }

            // The icon path is the launcher icon's A and B parts combined with Path.Combine.
            string iconFullPath = Path.Combine(ext.Metadata.LauncherIcon.A, ext.Metadata.LauncherIcon.B);
            return TryCreateDesktopShortcutForApp(GetBestShotcutName(ext), ext.UID, iconFullPath);
        }

        private bool TryCreateStartMenuShortcutForAppIfIconProvided(ExtensionData ext)
        {
            if (!CheckCanHaveShortcutForApp(ext))
            {
                return false;
            }

            //existing icon
            if (TryCreateStartMenuShortcutForApp(GetBestShotcutName(ext), ext.UID, Path.Combine(ext.Metadata.LauncherIcon.A, ext.Metadata.LauncherIcon.B)))
            {
                return true;
            }

            //create image via image + ico
            string icoFile = CreateIconFromAppImage(ext);
            // Reached only when the launcher icon file is missing. If the conversion returns null,
            // the call below logs "file not found" and returns false, because File.Exists is false
            // for null.
            return TryCreateStartMenuShortcutForApp(GetBestShotcutName(ext), ext.UID, icoFile);
        }

        private bool TryCreateStartMenuShortcutForApp(string i_AppName, string i_AppId, string i_AppIconPath)
        {
            try
            {
                // The start-menu shortcut needs an icon file on disk. A missing file is a warning
                // and a false result, not an exception.
                if (!File.Exists(i_AppIconPath))
                {
                    s_Logger.LogWarning("Failed to create start menu shortcut for app (file not found): {0}", i_AppIconPath);
                    return false;
                }

                string path = AppShortcutHelper.GenerateAppShortcutPath(i_AppName, IxneviaUpdater.IxneviaInfo.IxneviaStartMenuFolder);
                AppShortcutHelper.CreateLaunchShortcutForApp(path, i_AppId, i_AppIconPath);
                return true;
            }
            catch (Exception exception)
            {
                s_Logger.LogErrorEx("Failed to create start menu shortcut for app", exception);
                return false;
            }
        }

        private void TryDeleteStartMenuShortcutForApp(string i_AppName)
        {
            string path = AppShortcutHelper.GenerateAppShortcutPath(i_AppName, IxneviaUpdater.IxneviaInfo.IxneviaStartMenuFolder);
            AppShortcutHelper.TryDeleteStartMenuShortcutForApp(path);
        }

        private bool TryCreateDesktopShortcutForApp(string i_AppName, string i_AppId, string i_AppIconPath)
        {
            try
            {
                AppShortcutHelper.CreateDesktopShortcutForApp(i_AppName, i_AppId, i_AppIconPath);
            }
            catch (Exception exception)
            {
                s_Logger.LogErrorEx("Failed to create desktop shortcut for app", exception);
                return false;
            }

            // The id is tracked and the event raised only after the helper returned without
            // throwing. A failed creation leaves the state untouched.
            m_CurrentAppsWithDesktopShortcuts.Add(i_AppId);
            DesktopShortcutAdded?.Invoke(this, new DesktopShortcutChangedEventArgs { ExtensionId = i_AppId });
            return true;
        }

        public void DeleteDesktopShortcutForAppIfExists(string i_AppId)
        {
            // Untracked ids return at once. The id is dropped from the set before the helper runs,
            // so if the deletion throws, the id is no longer tracked.
            if (!m_CurrentAppsWithDesktopShortcuts.Remove(i_AppId))
            {
                return;
            }

            AppShortcutHelper.DeleteDesktopShortcutForApp(i_AppId);
            DesktopShortcutRemoved?.Invoke(this, new DesktopShortcutChangedEventArgs { ExtensionId = i_AppId });
        }

        public static bool CheckCanHaveShortcutForAppId(string i_AppId)
        {
            // Static, so it works without an instance. An unknown id yields null and therefore
            // false.
            return CheckCanHaveShortcutForApp(LoginSession.Instance.ExtensionDataManager.GetExtension(i_AppId));
        }

        public static bool CheckCanHaveShortcutForApp(ExtensionData i_Ext)
        {
            // Null-safe chain: extension, metadata and launcher icon must all exist, and the dock
            // button must not be disabled.
            return i_Ext != null &&
                   i_Ext.Metadata != null &&
                   i_Ext.Metadata.LauncherIcon != null &&
                   !i_Ext.DisableDockbutton;
        }

        public bool CheckHasShortcutForAppId(string i_AppId)
        {
            // Reflects only the in-memory set, not whether the file still exists on disk.
            return m_CurrentAppsWithDesktopShortcuts.Contains(i_AppId);
        }

        private static string GetBestShotcutName(ExtensionData ext)
        {
            if (ext == null || ext.Metadata == null)
            {
                // Without metadata the name is empty. Otherwise DisplayName is used as is, even if
                // it is null.
                return string.Empty;
            }

            return ext.DisplayName;
        }

        private string CreateIconFromAppImage(ExtensionData ext)
        {
            try
            {
                // Returns null when no bitmap is read or any step throws. Callers must handle a
                // null path.
                using (Bitmap baseImg = ExtensionMetadata.ReadIconFromDisk(ext.Metadata.IconPath, null))
                {
                    string icoPath = null;
                    if (baseImg != null)
                    {
                        icoPath = Path.Combine(ext.Metadata.IconPath.A, ext.Metadata.IconPath.B);
                        // The .ico is written next to the source image with only the extension
                        // swapped. For example, "icons/app.png" becomes "icons/app.ico".
                        icoPath = Path.ChangeExtension(icoPath, "ico");
                        using (IcoFormat ico = IconUtil.CreateIcon(baseImg))
                        {
                            // FileMode.Create overwrites an .ico left by an earlier run.
                            using (var stream = new FileStream(icoPath, FileMode.Create))
                            {
                                ico.Save(stream);
                                stream.Dispose();
                            }
                        }
                    }

                    return icoPath;
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Failed to create icon from image", ex);
                return null;
            }
        }
    }

    /// <summary>
    /// Carries the id of the app whose desktop shortcut was added or removed.
    /// </summary>
    public class DesktopShortcutChangedEventArgs : EventArgs
    {
        public string ExtensionId { get; set; }
    }
}
