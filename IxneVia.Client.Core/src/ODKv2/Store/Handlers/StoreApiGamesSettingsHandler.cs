/*
 * Serves the store page's game-settings requests. Each public Async method is async void and runs
 * its Internal counterpart on the thread pool with Task.Run. Exceptions are logged there, and the
 * caller gets no task to wait on. Getters turn the session's GameSettings into StoreGameSettings
 * through GenerateStoreGameSettings and answer through the callback. Setters change one setting
 * with the games manager and only log the outcome, except app auto-launch, which also answers the
 * page. If an Internal method throws before invoking its callback, the page gets no answer at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.BL.Interfaces.Service.Store;
using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils.Logging;
using ODKv2API;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKAdapters;

namespace IxneVia.Client.Core.ODKv2.Store.Handlers
{
    public class StoreApiGamesSettingsHandler
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        /// <summary>
        /// Because the work is awaited inside the same method, an exception from it is caught in
        /// the lambda and logged rather than escaping the async void method. The callback is
        /// invoked on a thread-pool thread.
        /// </summary>
        public static async void GetAllGamesSettingsAsync(JSFunctionDescriptor callback)
        {
            await Task.Run(() =>
            {
                try
                {
                    GetAllGamesSettingsInternal(callback);
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx("GetAllGamesSettingsAsync error", ex);
                }
            });
        }

        public static async void GetGameSettingsAsync(int gameClassId, JSFunctionDescriptor callback)
        {
            await Task.Run(() =>
            {
                try
                {
                    GetGameSettingsInternal(gameClassId, callback);
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx("GetGameSettingsAsync error", ex);
                }
            });
        }

        public static async void GetHotkeyAsync(string featureId, JSFunctionDescriptor callback)
        {
            await Task.Run(() =>
            {
                try
                {
                    GetHotkeyInternal(featureId, callback);
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx("GetHotkeyAsync error", ex);
                }
            });
        }

        public static async void SetAppAutoLaunchAsync(int gameClassId, string extensionId, bool enabled, JSFunctionDescriptor callback)
        {
            await Task.Run(() =>
            {
                try
                {
                    SetAppAutoLaunchInternal(gameClassId, extensionId, enabled, callback);
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx("SetAppAutoLaunchAsync error", ex);
                }
            });
        }

        public static async void SetOverlayAsync(int gameClassId, bool enabled)
        {
            await Task.Run(() =>
            {
                try
                {
                    SetOverlayInternal(gameClassId, enabled);
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx("SetOverlayInternal error", ex);
                }
            });
        }

        public static async void SetFPSEnabledAsync(int gameClassId, bool enabled)
        {
            await Task.Run(() =>
            {
                try
                {
                    SetFPSEnabledInternal(gameClassId, enabled);
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx("SetFPSEnabledAsync error", ex);
                }
            });
        }

        public static async void SetFPSLocationAsync(int gameClassId, eIndicationPosition location)
        {
            await Task.Run(() =>
            {
                try
                {
                    SetFPSLocationInternal(gameClassId, location);
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx("SetFPSLocationInternal error", ex);
                }
            });
        }

        #region Get methods

        private static void GetAllGamesSettingsInternal(JSFunctionDescriptor callback)
        {
            List<GameSettings> settings = LoginSession.Instance.GamesManager.Settings.GetAllGames();

            if (settings == null)
            {
                // A null list from the manager is still reported as success, with data set to
                // null.
                callback.Invoke(new object[] { new { status = "success", data = settings } });
                return;
            }

            // The array is sized to the number of settings. C# evaluates index++ before the
            // right-hand call, so a setting whose conversion throws leaves its slot null: with
            // three settings and the second failing, the page gets [s1, null, s3]. Entries for
            // which GenerateStoreGameSettings returns null are also null.
            StoreGameSettings[] result = new StoreGameSettings[settings.Count];

            int index = 0;
            foreach (var setting in settings)
            {
                try
                {
                    result[index++] = GenerateStoreGameSettings(setting);
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx("failed generating store game settings", ex);
                }
            }

            callback.Invoke(new object[] { new { status = "success", data = result } });
        }

        private static void GetGameSettingsInternal(int gameClassId, JSFunctionDescriptor callback)
        {
            // A null GameSettings converts to null without throwing, so an unknown class id is
            // answered as success with data null.
            GameSettings gameSettings = LoginSession.Instance.GamesManager.Settings.GetGame(gameClassId);
            StoreGameSettings storeSettings = null;

            try
            {
                storeSettings = GenerateStoreGameSettings(gameSettings);
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("failed generating store game settings", ex);
            }
            // The status is "success" even when conversion threw or produced null; only data tells
            // the page whether anything was found.
            callback.Invoke(new object[] { new { status = "success", data = storeSettings } });
        }

        private static void GetHotkeyInternal(string featureId, JSFunctionDescriptor callback)
        {
            var hotkey = LoginSession.Instance.GamesManager.Settings.Hotkeys.FindHotkey(featureId, null);
            
            // Only the pretty name and the enabled flag of the converted hotkey are passed on to
            // the page.
            var result = HotkeyUtils.ConvertHotkey(hotkey, eHotKeyActionType.Unknown);

            var data = new HotkeyInformation
            {
                Name = result.PrettyName,
                Enabled = result.IsEnabled
            };

            // data was just constructed and is never null here, so the status is always "success".
            // A failed lookup or conversion shows up instead as an exception logged by
            // GetHotkeyAsync, with no callback.
            callback.Invoke(new object[] { new { status = data != null ? "success" : "error", data = data } });
        }

        #endregion

        private static void SetAppAutoLaunchInternal(int gameClassId, string extensionId, bool enabled, JSFunctionDescriptor callback)
        {
            bool success = LoginSession.Instance.GamesManager.Settings.SetAppAutoLaunch(gameClassId, extensionId, enabled, true);
            // data echoes the requested class id whatever the outcome; only status carries the
            // result of SetAppAutoLaunch.
            callback.Invoke(new object[] { new { status = success ? "success" : "error", data = gameClassId } });
        }

        private static void SetOverlayInternal(int gameClassId, bool enabled)
        {
            bool success = LoginSession.Instance.GamesManager.Settings.SetOverlayEnabled(gameClassId, enabled, true, true);

            s_Logger.LogInfo("{0} set OverlayDisabled = {1} for game: {2}", success ? "successfully" : "failed to", enabled, gameClassId);
        }

        private static void SetFPSEnabledInternal(int gameClassId, bool enabled)
        {
            bool success = LoginSession.Instance.GamesManager.Settings.SetFPSEnabled(gameClassId, enabled, true);

            s_Logger.LogInfo("{0} set FPSEnabled = {1} for game: {2}", success ? "successfully" : "failed to", enabled, gameClassId);
        }

        private static void SetFPSLocationInternal(int gameClassId, eIndicationPosition location)
        {
            bool success = LoginSession.Instance.GamesManager.Settings.SetFPSLocation(gameClassId, location, true);

            s_Logger.LogInfo("{0} set FPSLocation = {1} for game: {2}", success ? "successfully" : "failed to", location, gameClassId);
        }

        /// <summary>
        /// Shared by both getters and public. It returns null for null settings, or when the games
        /// manager has no GameInfo for the settings' class id.
        /// </summary>
        public static StoreGameSettings GenerateStoreGameSettings(GameSettings settings)
        {
            if (settings == null)
                return null;

            // get info
            var currentlyPlayedGame = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame();
            var gameInfo = LoginSession.Instance.GamesManager.GetFirstGameInfoByClassId(settings.meta.ClassId);

            if (gameInfo == null)
                return null;

            // CurrentlyPlayed is true only when a game is being played and its class id equals
            // this game's class id; with nothing playing it is false.
            var gameSettings = new StoreGameSettings
            {
                Info = new StoreGameSettingsInfo
                {
                    ClassId = settings.meta.ClassId,
                    Name = gameInfo.GameTitle,
                    DisplayName = gameInfo.DisplayName,
                    ShortName = gameInfo.ShortTitle,
                    Genres = gameInfo.GameGenres,
                    CurrentlyPlayed = currentlyPlayedGame != null && gameInfo.GetGameClassId() == currentlyPlayedGame.GetGameClassId()
                },
                Settings = settings
            };

            // get launchers
            var launchers = LoginSession.Instance.GamesManager.GetGameLaunchersByClassId(settings.meta.ClassId);
            // LauncherIds is filled only when at least one launcher exists. With none, it keeps
            // whatever value StoreGameSettingsInfo gives it by default.
            if (launchers.Count > 0)
            {
                gameSettings.Info.LauncherIds = launchers.Select(launcher => launcher.ID).ToArray();
            }

            return gameSettings;
        }
    }
}
