/*
 * Declares the per-game settings store: lookups by game class id, setters for FPS display, overlay
 * and app auto-launch, marking games undetected, removal, and hotkey management at game, global
 * and extension level. Setters return a bool, while hotkey writes return a GamesSettingsSetResult.
 * The events report general modifications plus overlay and auto-launch enablement changes.
 */
using Newtonsoft.Json;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.BL.Interfaces.Settings;
using IxneVia.Client.BL.Managers.EventArguments;
using IxneVia.Client.BL.Managers.NewSettings;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.ObjectModel;
using System;
using System.Collections.Generic;

namespace IxneVia.Client.BL.Managers
{
	public interface IGamesSettingsManager
	{
		event EventHandler<GameSettingsEventArgs>						OnGameSettingsModified;
		event EventHandler<GameSettingsOverlayEnabledEventArgs>			OnOverlayEnabledByExtension;
		event EventHandler<GameSettingsOverlayEnabledEventArgs>			OnOverlayEnabledRequiredByExtension;
		event EventHandler<GameSettingsOverlayEnabledEventArgs>			OnOverlayEnabledRequiredByDedicatedExtension;
		event EventHandler<GameSettingsToggleableSettingChangedEventArgs>	OnOverlayEnablementChanged;
		event EventHandler<GameSettingsToggleableSettingChangedEventArgs>	OnAutoLaunchEnablementChanged;

		GameSettings GetGame(int gameClassId);
		List<GameSettings> GetAllGames();
        GamesSettings GetAllSettings();

		/// <summary>
		/// In this and the following setters, notify defaults to true, so a caller passes false to
		/// opt out.
		/// </summary>
		bool SetFPSEnabled(int gameClassId, bool enabled, bool notify = true);
		bool SetFPSLocation(int gameClassId, eIndicationPosition location, bool notify = true);
		/// <summary>
		/// userGesture defaults to false and must be passed as true explicitly.
		/// </summary>
		bool SetOverlayEnabled(int gameClassId, bool enabled, bool notify = true, bool userGesture = false);
		bool SetAppAutoLaunch(int gameClassId, string extensionId, bool enabled, bool notify = true);
		void SetGameUndetected(int gameClassId, bool notify = true);
		/// <summary>
		/// Unlike SetGameUndetected, this takes a GameInfo rather than an id and returns a
		/// GameSettings.
		/// </summary>
		GameSettings UndetectedGame(GameInfo game, bool notify = true);
		void EnableOverlayForExtension(ExtensionData extension, bool notify = true);
		/// <summary>
		/// This overload targets one game class id, has no notify flag and returns a bool, unlike
		/// the void overload above.
		/// </summary>
		bool EnableOverlayForExtension(ExtensionData extension, int gameClassId, bool simulateUserGesture, bool showUserNotification);
		bool RemoveGame(int gameClassId);

		IGamesSettingsManagerHotkeys Hotkeys { get; }

        /// <summary>
        /// overwrite defaults to false for both the game and the global hotkey setters.
        /// </summary>
        GamesSettingsSetResult SetGameHotkey(int gameClassId, Hotkey hotkey, bool overwrite = false);
		GamesSettingsSetResult SetGlobalHotkey(Hotkey hotkey, bool overwrite = false);
		IxneviaExtensionHotKey AddExtensionHotkey(string name, string uid, HotKeysSettings settings);

		/// <summary>
		/// Both the plural and the single delete scope hotkey names to an extension uid.
		/// </summary>
		GamesSettingsSetResult DeleteExtensionsHotkeys(IEnumerable<string> hotkeyNames, string uid);
		GamesSettingsSetResult DeleteExtensionsHotkey(string name, string uid);
		GamesSettingsSetResult DeleteGameHotkey(int gameId, Hotkey hotkey);
		GamesSettingsSetResult RestoreBuiltInHotkeys(List<IxneviaHotKey> hotkeys);
	}
}
