/*
 * Keeps the injected overlay's hotkey table in step with the saved hotkey settings, and turns
 * overlay key events back into client events. The static constructor waits for business-layer
 * initialization, done or failed. InitServices then caches the overlay, games manager and
 * extension service and subscribes to their events. Game launch, overlay connection, a hotkey
 * being set or removed, and an extension launching or closing all lead into SendHotkeysToOverlay
 * or SendHotkeyToOverlay. Key events from the overlay go the other way: the hotkey is looked up in
 * settings and raised on the GUI thread as HotkeyPressed or HotkeyReleased.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.Settings;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.Managers.NewSettings;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.CommonUtils.Logging;
using Hotkey = IxneVia.BL.Interfaces.Settings.Hotkey;
using HotKeyActionType = IxneVia.BL.Interfaces.Settings.HotKeyActionType;
using IxneVia.Kernel32;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using Ixnevia.Extensions;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.Core.Managers.Hotkeys
{
    public static class HotkeysOverlayService
    {
        public enum ExecuteHotkeysState
        {
            Execute = 0,
            DontExecute
        }

        public static event Action<IxneviaHotKeyEventArgs> HotkeyPressed;
        public static event Action<IxneviaHotKeyEventArgs> HotkeyReleased;

        private static readonly ILogger _logger = LogHelper.GetLogger();

        private static GamesManager _gamesManager;
        private static OverlayService _overlay;
        private static IExtensionsService _extensionService;
        private static ExecuteHotkeysState _executionState = ExecuteHotkeysState.Execute;

        /// <summary>
        /// Members that use _overlay, _gamesManager or _extensionService rely on InitServices,
        /// which runs only after one of these initialization events fires.
        /// </summary>
        static HotkeysOverlayService()
        {
            LoginSession.Instance.DoneBLInitialize += (s, e) => { InitServices(); };
            LoginSession.Instance.FailedBLInitialize += (s, e) => { InitServices(); };
        }

        /// <summary>
        /// Sends a signal to the injected overlay of the intended state of the hotkeys.
        /// The overlay will know to send/ignore the hotkeys based on this state.
        /// </summary>
        /// <param name="newState">New hotkey execution state</param>
        public static void SetExecutionState(ExecuteHotkeysState newState)
        {
            // Only forwards the flag to the overlay, and needs InitServices to have assigned
            // _overlay first.
            _overlay.SetHotKeyEnabled(newState == ExecuteHotkeysState.Execute);
        }

        private static void InitServices()
        {
            _overlay = LoginSession.Instance.OverlayService;
            _gamesManager = LoginSession.Instance.GamesManager;
            _extensionService = AppCenter.Instance.ExtensionsService;
            RegisterEvents();
        }

        private static void RegisterEvents()
        {
            // A launched game gets a full resend: the overlay's table is cleared and refilled for
            // that game's NativeID.
            _gamesManager.GameExecuted += info =>
            {
                _logger.LogInfo($"{info.DisplayName} launched. Sending hotkeys");
                SendHotkeysToOverlay(info.NativeID);
            };
            _overlay.OverlayClientConnected += (s, e) =>
            {
                // When the overlay connects while no game is being played, nothing is sent.
                int? gameId = _gamesManager.GetCurrentlyPlayedGame()?.NativeID;
                if (!gameId.HasValue)
                {
                    return;
                }

                _logger.LogInfo($"Overlay connected to game {gameId}. Sending hotkeys");
                SendHotkeysToOverlay(gameId.Value);
            };
            _overlay.HotKeyEvent += OverlayHotkeyEvent;
            _gamesManager.Settings.Hotkeys.HotkeySet += SendKeyToOverlayIfRelevant;
            // A removed hotkey is sent as an unbound copy, so the overlay's entry is updated to
            // have no key rather than deleted.
            _gamesManager.Settings.Hotkeys.HotkeyRemoved += key => SendHotkeyToOverlay(key, setUnassigned: true);
            // Launching an extension adds its hotkeys for the current game, and closing it removes
            // them; both pass the extension's UID to narrow the resend.
            _extensionService.WebAppLaunched += (s, e) => { ModifyHotkeysAfterAppStateChanged(e.UID, false); };
            _extensionService.WebAppClosed += (s, e) => { ModifyHotkeysAfterAppStateChanged(e.UID, true); };
        }

        private static void SendKeyToOverlayIfRelevant(int? gameID, Hotkey hotkey)
        {
            int? currentlyPlayedGameId = _gamesManager?.GetCurrentlyPlayedGame()?.NativeID;

            // With no injected process (id 0) there is no overlay to update, so the change is
            // dropped.
            if (_overlay?.Model?.CurrentInjectedProcessId == 0)
            {
                return;
            }

            // A hotkey with a null gameID is sent whatever game is running; a game-specific one is
            // sent only if that game is currently being played.
            if (currentlyPlayedGameId == gameID || gameID == null)
            {
                SendHotkeyToOverlay(hotkey);
            }
        }

        private static void SendHotkeysToOverlay(int id, bool clear = true, string UID = null, bool isAppClosed = false)
        {
            // A failed clear is only logged; the hotkeys are still sent on top of whatever the
            // overlay holds.
            if (clear && !_overlay.ClearHotKeys())
            {
                _logger.LogInfo("Clear hotkeys failed");
            }

            GamesSettings gamesSettings = _gamesManager.Settings.GetAllSettings();
            // A game with no settings entry, or a null one, gets an empty list of its own hotkeys.
            List<Hotkey> gameHotkeys = !gamesSettings.Games.ContainsKey(id)
                                               ? new List<Hotkey>()
                                               : gamesSettings.Games[id]?.Hotkeys ?? new List<Hotkey>();
            List<Hotkey> allHotkeys = gamesSettings.Hotkeys;
            // With a UID, both lists shrink to that extension's hotkeys; the only caller passing a
            // UID also passes clear as false, so other extensions' keys in the overlay stay
            // untouched.
            if (UID != null)
            {
                gameHotkeys = gameHotkeys.Where((k) => k.ExtensionUID == UID).ToList();
                allHotkeys = allHotkeys.Where((k) => k.ExtensionUID == UID).ToList();
            }

            // Add hotkeys
            foreach (var hotkey in allHotkeys)
            {
                IExtensionData data = _extensionService.GetExtension(hotkey.ExtensionUID)?.Data;
                // A hotkey whose extension is unknown or has no data is sent for every game;
                // otherwise it is sent only when the extension targets this game.
                if (data == null || data.DoesExtensionTargetGame(id))
                {
                    // A game-specific hotkey with the same binding overrides the global one.
                    // Example: a global F5 and game 7's own F5 give only game 7's F5, sent by the
                    // loop below.
                    bool inGameList = gameHotkeys.Any(key => key.BindingEqual(hotkey));
                    if (!inGameList)
                    {
                        AddOrRemoveHotkey(hotkey, isAppClosed);
                    }
                }
            }
            // Add game specific hotkeys
            foreach (var hotkey in gameHotkeys)
            {
                AddOrRemoveHotkey(hotkey, isAppClosed);
            }
        }

        private static void AddOrRemoveHotkey(Hotkey hotkey, bool remove)
        {
            // isAppClosed arrives here as remove, so a closed extension's hotkeys leave the
            // overlay through the same selection that added them.
            if (remove)
            {
                RemoveHotkeyFromOverlay(hotkey);
                return;
            }

            SendHotkeyToOverlay(hotkey);
        }

        private static void RemoveHotkeyFromOverlay(Hotkey hotkey)
        {
            if (hotkey == null)
            {
                return;
            }

            _overlay?.RemoveHotkey(HotkeyUtils.ConvertHotkey(hotkey, eHotKeyActionType.Hotkey));
        }

        private static void SendHotkeyToOverlay(Hotkey hotkey, bool setUnassigned = false)
        {
            // A Custom hotkey whose extension isn't running is skipped.
            if (hotkey == null || IsCustomHotkeyForNotRunningApp(hotkey))
            {
                return;
            }

            IxneviaHotKey overlayHotkey = HotkeyUtils.ConvertHotkey(hotkey, eHotKeyActionType.Hotkey);

            if (setUnassigned)
            {
                // Clearing the key and modifier keeps the hotkey entry but leaves it with no
                // binding.
                overlayHotkey.UpdateKeyAndModifier(VirtualKeyCode.Undefined, ModifierKeys.None);
            }

            // Hotkeys with the Localizing binding scope are never sent to the overlay.
            if (overlayHotkey.HotKeyBindingScope == eHotKeyBindingScope.Localizing)
            {
                return;
            }

            _overlay?.AddOrUpdateHotKey(overlayHotkey);
        }

        private static bool IsCustomHotkeyForNotRunningApp(Hotkey hotkey)
        {
            try
            {
                // Only a Custom hotkey tied to an extension can be skipped; any lookup error is
                // logged and the hotkey is treated as sendable.
                if (hotkey.ExtensionUID == null)
                {
                    return false;
                }

                if (hotkey.ActionType != HotKeyActionType.Custom)
                {
                    return false;
                }

                return !_extensionService.IsRunning(hotkey.ExtensionUID);
            }
            catch (System.Exception e)
            {
                _logger?.LogErrorEx("Detect custom hotkey for overlay error", e);
                return false;
            }
        }

        private static void ModifyHotkeysAfterAppStateChanged(string UID, bool isAppClosed)
        {
            // Extension launch and close events are ignored during shutdown and when no game is
            // being played.
            if (LoginSession.Instance.IsShuttingDown)
            {
                return;
            }

            GameInfo currentGame = _gamesManager.GetCurrentlyPlayedGame();
            if (currentGame == null)
            {
                return;
            }

            // This path keys the settings by GetGameClassId(), while launch and connect use
            // NativeID.
            SendHotkeysToOverlay(currentGame.GetGameClassId(), false, UID, isAppClosed);
        }

        private static void OverlayHotkeyEvent(object sender, HotKeyEventArgs e)
        {
            // In the DontExecute state, key events are dropped before any lookup.
            if (_executionState == ExecuteHotkeysState.DontExecute)
            {
                return;
            }

            string hotkeyName = e.HotKeyName;
            // Pulls the extension UID out of the overlay's hotkey name and leaves the bare name in
            // hotkeyName, so the settings lookup gets both.
            string UID = HotkeyUtils.TryExtractHotkeyExtensionId(ref hotkeyName);
            IxneviaHotKey hotKey = HotkeyUtils.ConvertHotkey(_gamesManager.Settings.Hotkeys.FindHotkey(hotkeyName, UID), eHotKeyActionType.Hotkey);
            // If no hotkey results, the error logs the name exactly as the overlay sent it.
            if (hotKey == null)
            {
                _logger.LogError("OverlayHotkeyEvent - Failed to find hotkey " + e.HotKeyName);
                return;
            }

            IxneviaHotKeyEventArgs args = new IxneviaHotKeyEventArgs
                                           {
                                               IxneviaHotKey = hotKey,
                                               KeyState = e.IsDown ? eKeyState.Down : eKeyState.Up
                                           };

            // Subscribers run on the GUI thread; the pressed or released event fires before
            // KeyBindingManager is notified.
            RunOnGUI.RunGUI(() =>
            {
                if (e.IsDown)
                {
                    HotkeyPressed?.Invoke(args);
                }
                else
                {
                    HotkeyReleased?.Invoke(args);
                }
                LoginSession.Instance.KeyBindingManager.NotifyHotKey(args);
            });
        }
    }
}
