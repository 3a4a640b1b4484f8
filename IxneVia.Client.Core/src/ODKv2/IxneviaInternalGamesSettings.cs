/*
 * Exposes per-game settings and hotkeys to a browser-hosted extension under the name
 * "gamesSettings". Each JavaScript call becomes a call on
 * LoginSession.Instance.GamesManager.Settings, and the answer goes back through the supplied
 * JSFunctionDescriptor as an anonymous object or a GamesSettingsSetResult. Settings-modified
 * notifications are subscribed in the constructor, but hotkey-change notifications are subscribed
 * only once a page registers an "onHotkeyChanged" listener. Both arrive through private handlers
 * that re-raise them by name with InvokeEvent, and Dispose detaches both from the shared settings
 * manager. The setters and getHotkey accept a null callback, while assureGame, getAllGames,
 * getGame, removeGame and setOverlayEnabled require a non-null one.
 */
using Ixnevia.Cef;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using IxneVia.BL.Interfaces.Settings;
using IxneVia.Client.BL;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.Core.Windows;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using ODKv2API;
using IxneVia.Client.BL.Managers;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Service.Store;
using IxneVia.Client.BL.Managers.EventArguments;
using IxneVia.Client.BL.Managers.NewSettings;

namespace IxneVia.Client.Core.ODKv2
{
    public class IxneviaInternalGamesSettings : ODKv2APILocalHelper, IIxneviaInternalGamesSettings
    {
        /// <summary>
        /// Raised by name through InvokeEvent from Hotkeys_HotkeyChanged and has no default
        /// handler, unlike the event below.
        /// </summary>
        public event Action<Hotkey> onHotkeyChanged;
        /// <summary>
        /// The empty default delegate keeps the field from ever being null; this class still sends
        /// the notification through InvokeEvent under the same name.
        /// </summary>
        public event Action<object> onGameSettingsModified = delegate (object args) { };

        /// <summary>
        /// Subscribes to settings modifications at once, so every instance forwards them from
        /// construction until Dispose, whether or not a page listens.
        /// </summary>
        public IxneviaInternalGamesSettings(IWebBrowser i_BrowserView, IExtension i_Extension, ODKv2APILocalHelper parent)
            : base(i_BrowserView, i_Extension, parent)
        {
            LoginSession.Instance.GamesManager.Settings.OnGameSettingsModified += GamesSettingsManager_OnGameSettingsModified;
        }

        /// <summary>
        /// Unsubscribes both handlers before base disposal. Removing HotkeyChanged is harmless even
        /// if no "onHotkeyChanged" listener was ever added, because removing an unattached delegate
        /// leaves a C# event unchanged.
        /// </summary>
        public override void Dispose()
        {
            LoginSession.Instance.GamesManager.Settings.OnGameSettingsModified -= GamesSettingsManager_OnGameSettingsModified;
            LoginSession.Instance.GamesManager.Settings.Hotkeys.HotkeyChanged -= Hotkeys_HotkeyChanged;

            base.Dispose();
        }

        protected override string Name => "gamesSettings";

        /// <summary>
        /// Finds the first game entry with this class id and asks the settings manager for its
        /// settings through UndetectedGame. It replies "error" with a reason when the game is not
        /// in the games list or no settings come back, and otherwise "success" with the settings as
        /// data.
        /// </summary>
        public void assureGame(int gameClassId, JSFunctionDescriptor callback)
        {
            GameInfo gameInfo = LoginSession.Instance.GamesManager.GetFirstGameInfoByClassId(gameClassId);
            if (gameInfo == null)
            {
                s_Logger.LogError("failed to find {0} for settings", gameClassId);
                callback.Invoke(new {status = "error", gameClassId = gameClassId, error = "failed to find game in games-list"});
                return;
            }

            var gameSettings = LoginSession.Instance.GamesManager.Settings.UndetectedGame(gameInfo);

            if (gameSettings != null)
            {
                callback.Invoke(new {status = "success", gameClassId, data = gameSettings});
            }
            else
            {
                s_Logger.LogError("failed to add {0} for settings", gameClassId);
                callback.Invoke(new {status = "error", gameClassId = gameClassId, error = "failed to add game setting"});
            }
        }

        public void getAllGames(JSFunctionDescriptor callback)
        {
            IList<GameSettings> games = LoginSession.Instance.GamesManager.Settings.GetAllGames();

            // A null list is reported as success with no data field rather than as an error, so
            // callers must treat a missing data property as "no games".
            if (games == null)
            {
                callback.Invoke(new {status = "success"});
                return;
            }

            GameSettings[] resultGames = games.ToArray();
            callback.Invoke(new {status = "success", data = resultGames});
        }

        /// <summary>
        /// Replies success even when GetGame finds nothing; data is then null, so callers tell a
        /// missing game apart by that value.
        /// </summary>
        public void getGame(int gameClassId, JSFunctionDescriptor callback)
        {
            GameSettings gameSettings = LoginSession.Instance.GamesManager.Settings.GetGame(gameClassId);

            callback.Invoke(new {status = "success", gameClassId = gameClassId, data = gameSettings});
        }

        /// <summary>
        /// Looks up the feature's hotkey with no uid, converts it with action type none and returns
        /// only its display name and enabled flag. A null callback makes the method return before
        /// any lookup.
        /// </summary>
        public void getHotkey(string featureId, JSFunctionDescriptor callback)
        {
            if (callback == null)
            {
                return;
            }
            Hotkey hotkey = LoginSession.Instance.GamesManager.Settings.Hotkeys.FindHotkey(featureId, null);
            IxneviaHotKey convertedHotkey = HotkeyUtils.ConvertHotkey(hotkey, eHotKeyActionType.none);

            // An unconvertible or missing hotkey yields "hotkey not found" and no data.
            if (convertedHotkey == null)
            {
                callback.Invoke(new {status = "error", error = "hotkey not found"});
                return;
            }

            HotkeyInformation hotkeyInfo = new HotkeyInformation()
            {
                Name = convertedHotkey.PrettyName,
                Enabled = convertedHotkey.IsEnabled,
            };

            callback.Invoke(new {status = "success", data = hotkeyInfo});
        }

        /// <summary>
        /// Works like the overload above, except that uid is passed to FindHotkey instead of null.
        /// </summary>
        public void getHotkey(string featureId, string uid, JSFunctionDescriptor callback)
        {
            if (callback == null)
            {
                return;
            }
            Hotkey hotkey = LoginSession.Instance.GamesManager.Settings.Hotkeys.FindHotkey(featureId, uid);
            IxneviaHotKey convertedHotkey = HotkeyUtils.ConvertHotkey(hotkey, eHotKeyActionType.none);

            if (convertedHotkey == null)
            {
                callback.Invoke(new {status = "error", error = "hotkey not found"});
                return;
            }

            HotkeyInformation hotkeyInfo = new HotkeyInformation()
            {
                Name = convertedHotkey.PrettyName,
                Enabled = convertedHotkey.IsEnabled,
            };

            callback.Invoke(new {status = "success", data = hotkeyInfo});
        }

        /// <summary>
        /// Reports the manager's RemoveGame result as a boolean success flag rather than the status
        /// string the other methods use.
        /// </summary>
        public void removeGame(int gameClassId, JSFunctionDescriptor callback)
        {
            bool success = LoginSession.Instance.GamesManager.Settings.RemoveGame(gameClassId);

            callback.Invoke(new {success = success, gameClassId = gameClassId});
        }

        /// <summary>
        /// Resolves the extension data for this helper's UID, then asks the manager to enable the
        /// overlay for that extension on the game. The gesture and notification flags are passed
        /// through, and the reply status mirrors the boolean result.
        /// </summary>
        public void setOverlayEnabled(int gameClassId, bool simulateUserGesture, bool showUserNotification, JSFunctionDescriptor callback)
        {
            string guid = UID;
            ExtensionData extensionData = LoginSession.Instance.ExtensionDataManager.GetExtension(guid);

            if (Extension == null)
            {
                callback.Invoke(new {status = "error", gameClassId = gameClassId, error = "couldn't find the extension"});
                return;
            }

            var success = LoginSession.Instance.GamesManager.Settings.EnableOverlayForExtension(extensionData, gameClassId, simulateUserGesture, showUserNotification);
            callback.Invoke(new {status = success ? "success": "error", gameClassId = gameClassId});
        }
        
        /// <summary>
        /// Changes the overlay flag for the game and logs the outcome, success or not. It replies
        /// only when a callback is supplied.
        /// </summary>
        public void setOverlay(int gameClassId, bool enabled, JSFunctionDescriptor callback)
        {
            var success = LoginSession.Instance.GamesManager.Settings.SetOverlayEnabled(gameClassId, enabled, true, true);
            s_Logger.LogInfo("{0} set OverlayEnabled = {1} for game: {2}",
                success ? "successfully" : "failed to", enabled, gameClassId);
            if (callback != null)
            {
                callback.Invoke(new { status = success ? "success" : "error", gameClassId = gameClassId });
            }
        }

        /// <summary>
        /// Follows the same pattern as setOverlay but without logging; extensionId is passed with
        /// the game id to the manager.
        /// </summary>
        public void setAppAutoLaunch(int gameClassId, string extensionId, bool enabled, JSFunctionDescriptor callback)
        {
            var success = LoginSession.Instance.GamesManager.Settings.SetAppAutoLaunch(gameClassId, extensionId, enabled, true);
            if (callback != null)
            {
                callback.Invoke(new { status = success ? "success" : "error", gameClassId = gameClassId });
            }
        }
        
        public void setFPSEnabled(int gameClassId, bool enabled, JSFunctionDescriptor callback)
        {
            var success = LoginSession.Instance.GamesManager.Settings.SetFPSEnabled(gameClassId, enabled, true);
            s_Logger.LogInfo("{0} set FPSEnabled = {1} for game: {2}",
                success ? "successfully" : "failed to", enabled, gameClassId);
            if (callback != null)
            {
                callback.Invoke(new { status = success ? "success" : "error", gameClassId = gameClassId });
            }
        }
        
        /// <summary>
        /// Logs the requested position together with whether the manager accepted it.
        /// </summary>
        public void setFPSLocation(int gameClassId, eIndicationPosition location, JSFunctionDescriptor callback)
        {
            var success = LoginSession.Instance.GamesManager.Settings.SetFPSLocation(gameClassId, location, true);
            s_Logger.LogInfo("{0} set FPSLocation = {1} for game: {2}",
                success ? "successfully" : "failed to", location, gameClassId);
            if (callback != null)
            {
                callback.Invoke(new { status = success ? "success" : "error", gameClassId = gameClassId });
            }
        }
        
        /// <summary>
        /// A null hotkey, or one whose Validate returns false, is rejected without touching
        /// settings and answered with a GamesSettingsSetResult for this game id. Otherwise the
        /// manager's own result object is forwarded unchanged.
        /// </summary>
        public void setGameHotkey(int gameClassId, Hotkey hotkey, JSFunctionDescriptor callback)
        {
            if (hotkey == null || !hotkey.Validate())
            {
                if (callback != null)
                {
                    var ret = new GamesSettingsSetResult(gameClassId) {Success = false, Error = "invalid hotkey"};
                    callback.Invoke(ret);
                }
                return;
            }

            GamesSettingsSetResult result = LoginSession.Instance.GamesManager.Settings.SetGameHotkey(gameClassId, hotkey);
            if (callback != null)
            {
                callback.Invoke(result);
            }
        }
        
        /// <summary>
        /// Validates like setGameHotkey, then uses hotkey.GameIDs to choose between per-game and
        /// global storage.
        /// </summary>
        public void setGlobalHotkey(Hotkey hotkey, JSFunctionDescriptor callback)
        {
            if (hotkey == null || !hotkey.Validate())
            {
                if (callback != null)
                {
                    var ret = new GamesSettingsSetResult() {Success = false, Error = "invalid hotkey"};
                    callback.Invoke(ret);
                }
                return;
            }
            
            // A null GameIDs makes the lifted comparison null > 0 false, so it takes the global
            // branch just like an empty array. With GameIDs = [1, 2], setGameHotkey runs for games
            // 1 and 2 with a null callback, and each call re-validates the same hotkey. Their
            // individual results are not collected, and the caller receives a fixed Success = true
            // result.
            if (hotkey.GameIDs?.Length > 0)
            {
                // this is a dedicated hotkey that should apply to the GameIDs specified only
                hotkey.GameIDs?.ForEach((gid) => setGameHotkey(gid, hotkey, null));
                if (callback != null)
                {
                    var ret = new GamesSettingsSetResult() { Success = true, Error = "updated for dedicate game's only" };
                    callback.Invoke(ret);
                }
            }
            else
            {
                // With no game ids, the hotkey is stored as global and the manager's result object
                // is forwarded as is.
                GamesSettingsSetResult result = LoginSession.Instance.GamesManager.Settings.SetGlobalHotkey(hotkey);
                if (callback != null)
                {
                    callback.Invoke(result);
                }
            }
        }

        protected override void OnEventListenerAdded(string eventName)
        {
            if (eventName == "onHotkeyChanged")
            {
                // Removing before adding leaves at most one subscription however often the
                // listener is registered, so each change is forwarded once.
                LoginSession.Instance.GamesManager.Settings.Hotkeys.HotkeyChanged -= Hotkeys_HotkeyChanged;
                LoginSession.Instance.GamesManager.Settings.Hotkeys.HotkeyChanged += Hotkeys_HotkeyChanged;
            }
            base.OnEventListenerAdded(eventName);
        }

        /// <summary>
        /// Sends only e.Settings as the event payload, dropping the sender and the rest of the
        /// args.
        /// </summary>
        private void GamesSettingsManager_OnGameSettingsModified(object sender, GameSettingsEventArgs e)
        {
            InvokeEvent("onGameSettingsModified", e.Settings);
        }

        /// <summary>
        /// Packs the nullable game id and the hotkey into one object with properties gameId and
        /// hotkey; a null gameId is passed through unchanged.
        /// </summary>
        private void Hotkeys_HotkeyChanged(int? gameId, Hotkey hotkey)
        {
            var args = new { gameId, hotkey };
            this.InvokeEvent("onHotkeyChanged", args);
        }

        private static readonly ILogger s_Logger = LogHelper.GetLogger();
    }
}
