using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Properties;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// The games the user keeps a shortcut to in the dock (the game class ids in the general
    /// settings), their icons, and their launch.
    /// </summary>
    public class GameShortcutsManager
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        public void LaunchGame(int i_GameClassId, Action<bool> i_Callback)
        {
            LaunchGame(i_GameClassId, false, i_Callback);
        }

        /// <summary>
        /// Starts an installed game of the class; the callback tells whether it started.
        /// i_FromUser marks a launch the user asked for in the client's own windows.
        /// </summary>
        public void LaunchGame(int i_GameClassId, bool i_FromUser, Action<bool> i_Callback = null)
        {
            GamesManager.GameLaunchResult result = LoginSession.Instance.GamesManager.LaunchGame(i_GameClassId);
            bool launched = result == GamesManager.GameLaunchResult.None;
            if (!launched)
                s_Logger.LogWarning($"launch of game {i_GameClassId} ({(i_FromUser ? "user" : "app")}) failed: {result}");
            i_Callback?.Invoke(launched);
        }

        public bool HasGameShortcut(int i_GameClassId)
        {
            return SettingsBL.StaticGeneral.GamesShortcutInDock.Value?.Contains(i_GameClassId.ToString()) == true;
        }

        /// <summary>
        /// Adds the game's shortcut, or removes it when there is one; the callback gets the game
        /// and whether the shortcut is there now.
        /// </summary>
        public void AddOrRemoveGameShortcut(int i_GameClassId, Action<int, bool> i_Callback)
        {
            string id = i_GameClassId.ToString();
            var shortcuts = new List<string>(SettingsBL.StaticGeneral.GamesShortcutInDock.Value ?? new List<string>());
            bool added = !shortcuts.Remove(id);
            if (added)
                shortcuts.Add(id);
            SettingsBL.StaticGeneral.GamesShortcutInDock.Value = shortcuts;

            i_Callback?.Invoke(i_GameClassId, added);
        }

        /// <summary>
        /// The icon of the game's executable as installed here, else its icon file, else the
        /// default game icon.
        /// </summary>
        public static ImageSource GetGameDesktopIconOrDefaultIconIfNull(GameInfo i_Game)
        {
            try
            {
                string exe = LoginSession.Instance?.GamesManager?.GetInstalledGamesInfo()
                    .FirstOrDefault(x => x.GameInfoID == i_Game?.ID)?.ProcessPath;
                if (!string.IsNullOrEmpty(exe) && File.Exists(exe))
                {
                    using (System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(exe))
                    {
                        if (icon != null)
                        {
                            ImageSource source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(icon.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                            source.Freeze();
                            return source;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(i_Game?.IconFile) && File.Exists(i_Game.IconFile))
                    return LoadImage(File.ReadAllBytes(i_Game.IconFile));
            }
            catch (Exception ex)
            {
                s_Logger.LogWarningEx("game icon of " + i_Game?.ID + " could not be read", ex);
            }

            return LoadImage(Resources.DefaultGameIcon);
        }

        private static ImageSource LoadImage(byte[] i_Bytes)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = new MemoryStream(i_Bytes);
            image.EndInit();
            image.Freeze();
            return image;
        }
    }
}
