using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Controls;
using IxneVia.Client.Core.Data;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// The games' shortcuts: a game can have a button in the dock (its class id is kept in the
    /// GamesShortcutInDock setting), and games are launched from here through the games manager.
    /// </summary>
    public class GameShortcutsManager
    {
        private const string k_DockButtonNamePrefix = "Game_";
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        /// <summary>
        /// The game's icon file when it has one on disk, else the default game icon.
        /// </summary>
        public static ImageSource GetGameDesktopIconOrDefaultIconIfNull(GameInfo i_GameInfo)
        {
            if (i_GameInfo != null && !string.IsNullOrEmpty(i_GameInfo.IconFile) && File.Exists(i_GameInfo.IconFile))
            {
                return new BitmapImage(new Uri(i_GameInfo.IconFile, UriKind.Absolute));
            }

            BitmapImage defaultIcon = new BitmapImage();
            defaultIcon.BeginInit();
            defaultIcon.StreamSource = new MemoryStream(Properties.Resources.DefaultGameIcon);
            defaultIcon.EndInit();
            return defaultIcon;
        }

        public void LaunchGame(int i_GameClassID, Action<GamesManager.GameLaunchResult> i_Callback)
        {
            LaunchGame(i_GameClassID, false, i_Callback);
        }

        /// <summary>
        /// Launches an installed game of the class; with i_ShowErrorOnFailure a failure is told to
        /// the user. The callback gets the result.
        /// </summary>
        public void LaunchGame(int i_GameClassID, bool i_ShowErrorOnFailure = false, Action<GamesManager.GameLaunchResult> i_Callback = null)
        {
            GamesManager.GameLaunchResult result = LoginSession.Instance.GamesManager.LaunchGame(i_GameClassID);
            if (result != GamesManager.GameLaunchResult.None)
            {
                s_Logger.LogWarning("Launching game class " + i_GameClassID + " failed: " + result);
                if (i_ShowErrorOnFailure)
                {
                    GameInfo game = LoginSession.Instance.GamesManager.GetFirstGameInfoByClassId(i_GameClassID);
                    WindowsManager.Instance.MessageAndErrorWindowsManagerObj.ShowMessage_FileNotFound(game?.DisplayName ?? i_GameClassID.ToString());
                }
            }

            i_Callback?.Invoke(result);
        }

        /// <summary>
        /// Puts the game's button in the dock when it has none, else takes it out; the setting
        /// follows. The callback gets the game's class id and whether the button was added.
        /// </summary>
        public void AddOrRemoveGameShortcut(int i_GameClassID, Action<int, bool> i_Callback)
        {
            List<string> docked = SettingsBL.StaticGeneral.GamesShortcutInDock.Value;
            string id = i_GameClassID.ToString();
            bool add = !docked.Contains(id);
            if (add)
            {
                docked.Add(id);
                addDockButton(i_GameClassID);
            }
            else
            {
                docked.Remove(id);
                DockButtonsManager buttons = ApplicationDataManager.Instance.ApplicationModel.DockButtonsManager;
                buttons.RemoveDockButton(buttons.GetButton(k_DockButtonNamePrefix + id), true, false);
            }

            SettingsBL.StaticGeneral.GamesShortcutInDock.Value = docked;
            i_Callback?.Invoke(i_GameClassID, add);
        }

        /// <summary>
        /// Puts the buttons of the games kept in the setting in the dock (when the dock is filled).
        /// </summary>
        public void AddDockedGamesButtons()
        {
            foreach (string id in SettingsBL.StaticGeneral.GamesShortcutInDock.Value)
            {
                int gameClassID;
                if (int.TryParse(id, out gameClassID))
                {
                    addDockButton(gameClassID);
                }
            }
        }

        private void addDockButton(int i_GameClassID)
        {
            DockButtonsManager buttons = ApplicationDataManager.Instance.ApplicationModel.DockButtonsManager;
            string name = k_DockButtonNamePrefix + i_GameClassID;
            ButtonDock button = buttons.GetButton(name);
            if (button == null)
            {
                GameInfo game = LoginSession.Instance.GamesManager.GetFirstGameInfoByClassId(i_GameClassID);
                string title = game?.DisplayName ?? i_GameClassID.ToString();
                button = new ButtonDock { Name = name, Content = title, ToolTip = title };
                button.Click += (sender, e) => LaunchGame(i_GameClassID, true);
            }

            buttons.AddDockButton(button, true, false);
        }
    }
}
