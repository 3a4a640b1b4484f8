using IWshRuntimeLibrary;
using System.IO;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;
using System.Drawing;
using System;
using System.Reflection;
using IxneviaUpdater;

namespace IxneVia.Client.BL.Utils
{
    public static class AppShortcutHelper
    {
        /// <summary>
        /// Create shortcut
        /// </summary>
        public static void CreateShortcut(string i_ShortcutPath, string i_TargetFileLocation, string i_Arguments, string i_IconPath)
        {
            //create a the WshShell object
            WshShell shell = new WshShellClass();

            //Get the IwshShortcut object
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(i_ShortcutPath);

            // Sets the icon from the .ico path that CreateIconForApp returns.
            shortcut.IconLocation = i_IconPath;

            //the file our shortcut should point to
            shortcut.TargetPath = i_TargetFileLocation;
            shortcut.Arguments = i_Arguments;

            // save shortcut
            shortcut.Save();
        }

        /// <summary>
        /// Puts "&lt;title&gt;.lnk" on the desktop pointing at IxneviaLauncher.exe with "-launchapp
        /// &lt;id&gt;", then records its path so it can be deleted later.
        /// </summary>
        public static void CreateShortcutForApp(string i_AppId, string i_AppTitle, string i_IconPath)
        {
            string shortcutsDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            string appShortcutName = String.Format("{0}.lnk", String.Join("_", i_AppTitle.Split(Path.GetInvalidFileNameChars())));

            string shortcutPath = Path.Combine(shortcutsDirectoryPath,appShortcutName);
            CreateLaunchShortcutForApp(shortcutPath, i_AppId, i_IconPath);

            // Records the path only after the shortcut has been saved, so a failed save leaves no
            // registry entry.
            ApplicationShortcutAddRemoveHelper.AddOrUpdateApplicationShortcutLocation(i_AppId, shortcutPath);
        }

        /// <summary>A shortcut at the given path that launches the app (the Start menu's, which is not recorded).</summary>
        public static void CreateLaunchShortcutForApp(string i_ShortcutPath, string i_AppId, string i_IconPath)
        {
            // The launcher has to sit in the same folder as the entry assembly.
            string binData = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string targetExePath = Path.Combine(binData, "IxneviaLauncher.exe");
            string arguments = string.Format("-launchapp {0}", i_AppId);

            Directory.CreateDirectory(Path.GetDirectoryName(i_ShortcutPath));
            CreateShortcut(i_ShortcutPath, targetExePath, arguments, i_IconPath);
        }

        /// <summary>The desktop shortcut of the app, recorded so it can be found and deleted later.</summary>
        public static void CreateDesktopShortcutForApp(string i_AppName, string i_AppId, string i_IconPath)
        {
            CreateShortcutForApp(i_AppId, i_AppName, i_IconPath);
        }

        public static void DeleteDesktopShortcutForApp(string i_AppId)
        {
            DeleteShortcutForApp(i_AppId);
        }

        /// <summary>"&lt;folder&gt;\&lt;name&gt;.lnk".</summary>
        public static string GenerateAppShortcutPath(string i_AppName, string i_Folder)
        {
            return Path.Combine(i_Folder, String.Format("{0}.lnk", i_AppName));
        }

        /// <summary>Deletes the shortcut file if it is there; a locked file stays.</summary>
        public static void TryDeleteStartMenuShortcutForApp(string i_ShortcutPath)
        {
            try
            {
                if (File.Exists(i_ShortcutPath))
                {
                    File.Delete(i_ShortcutPath);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>The ids of the apps with a recorded desktop shortcut.</summary>
        public static string[] GetCurrentShortcutAppIds()
        {
            return ApplicationShortcutAddRemoveHelper.GetApplicationIds();
        }

        /// <summary>Forgets the recorded shortcuts whose file the user deleted.</summary>
        public static void CleanRegistryOfMissingShortcuts()
        {
            foreach (string appId in GetCurrentShortcutAppIds())
            {
                if (!File.Exists(ApplicationShortcutAddRemoveHelper.GetApplicationShortCutPath(appId)))
                {
                    ApplicationShortcutAddRemoveHelper.DeleteApplicationShortCut(appId);
                }
            }
        }

        public static void DeleteShortcutForApp(string i_AppId)
        {
            ApplicationShortcutAddRemoveHelper.DeleteApplicationShortCut(i_AppId);
        }

        public static String CreateIconForApp(BitmapSource i_Icon, String i_AppId)
        {
            Bitmap bitmap = ImageUtils.BitmapSourceToBitmap(i_Icon);

            Random randomIntGenerator = new Random();

            // This can fail to create the icon file.
            String fileName = String.Format("{0}_{1}.ico", i_AppId, randomIntGenerator.Next(10000));
            String iconPath = Path.Combine(IxneviaInfo.IxneviaAppIconsFolder, fileName);

            IcoFormat icon = IconUtil.CreateIcon(bitmap);
            using (FileStream stream = new FileStream(iconPath, FileMode.Create))
            {
                icon.Save(stream);
            }

            return iconPath;
        }
    }
}
