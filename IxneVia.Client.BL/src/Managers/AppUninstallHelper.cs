using System;
using System.IO;
using Microsoft.Win32;
using IxneVia.Client.CommonUtils;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// The apps' entries in Windows' installed programs: one key per app id under the current
    /// user's Uninstall key, whose uninstall command has the client remove the app
    /// ("-uninstall-multiple-apps &lt;id&gt;").
    /// </summary>
    public static class AppUninstallHelper
    {
        private const string k_UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string k_KeyPrefix = "Ixnevia_";

        public static bool AppHasUninsallerKey(string i_AppId)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath(i_AppId)))
            {
                return key != null;
            }
        }

        public static void RemoveAppUninsaller(string i_AppId)
        {
            Registry.CurrentUser.DeleteSubKeyTree(keyPath(i_AppId), false);
        }

        public static void CreateOrUpdateAppUninstaller(string i_AppId, string i_DisplayName, Version i_Version, string i_IconPath)
        {
            string client = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IxneviaLauncher.exe");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath(i_AppId)))
            {
                key.SetValue("DisplayName", i_DisplayName ?? i_AppId);
                key.SetValue("DisplayVersion", i_Version?.ToString() ?? "");
                key.SetValue("DisplayIcon", i_IconPath);
                key.SetValue("Publisher", "Ixnevia");
                key.SetValue("UninstallString", string.Format("\"{0}\" -uninstall-multiple-apps {1}", client, i_AppId));
                key.SetValue("NoModify", 1, RegistryValueKind.DWord);
                key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Starts the client's own uninstall, without asking the user, through the updater (the
        /// setup and service process); run once every app has been removed.
        /// </summary>
        public static void RunUninstallerWithSilentUninstall()
        {
            UpdatesServiceManager.Instance.RunUpdaterCommand(new[] { "/" + eSetupCommand.Uninstall + " ", "/Silent " }, true);
        }

        private static string keyPath(string i_AppId)
        {
            return k_UninstallKey + @"\" + k_KeyPrefix + i_AppId;
        }
    }
}
