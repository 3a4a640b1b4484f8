/*
 * Keeps per-game settings as JSON records in a LevelDB store, keyed by the game's class id as a
 * decimal string, with global hotkeys under a separate "hotkeys" key. These cover overlay and FPS
 * display state, hotkeys, auto-launch apps, detection metadata and play statistics. Public setters
 * share one read-modify-write path: GetGame loads a record and attaches game info from the login
 * session's games manager, the setter changes a field, SetGame writes it back, and events tell
 * listeners what changed. Hotkey and extension work goes to two helper handlers that share this
 * manager and the same storage. When the store does not exist yet, a one-time migration from the
 * older installed-games setting runs after the login session reports its extension data manager
 * ready.
 */
namespace IxneVia.Client.BL.Managers
{
    using CommonUtils;
    using CommonUtils.Logging;
    using CommonUtils.Utils;
    using Framework;
    using Framework.Leveldb;
    using Framework.Settings;
    using IxneVia.BL.Interfaces.ODKv2;
    using IxneVia.BL.Interfaces.ODKv2.AppSettings;
    using IxneVia.BL.Interfaces.Settings;
    using NewSettings;
    using ObjectModel;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using EventArguments;
    using ODKAdapters;
    using IxneVia.BL.Interfaces.Games;
    using IxneVia.BL.Interfaces.Enums;

    using IxneviaExtensionHotKey = ObjectModel.IxneviaExtensionHotKey;
    using IxneviaHotKey = ObjectModel.IxneviaHotKey;
    /// <summary>
    /// Game records are created in two ways: GameDetected when a game is seen or migrated, and
    /// UndetectedGame when a record is needed for a game that has not been detected, for instance
    /// before enabling its overlay for an extension.
    /// </summary>
    public class GamesSettingsManager : IGamesSettingsManager
    {
        #region Members

        /// <summary>
        /// Static, which lets the static TemporarilyCloneDB log before any instance exists.
        /// </summary>
        private static ILogger _logger = LogHelper.GetLogger(false);

        #endregion

        #region Events

        /// <summary>
        /// Raised after a game record is saved, unless the caller passed notify false; GameDetected
        /// raises it with no notify option.
        /// </summary>
        public event EventHandler<GameSettingsEventArgs> OnGameSettingsModified;
        public event EventHandler<GameSettingsOverlayEnabledEventArgs> OnOverlayEnabledByExtension;
        /// <summary>
        /// This event and the dedicated-extension one are raised only when the extension is not
        /// being installed at startup; during startup installs the overlay is enabled directly
        /// instead.
        /// </summary>
        public event EventHandler<GameSettingsOverlayEnabledEventArgs> OnOverlayEnabledRequiredByExtension;
        public event EventHandler<GameSettingsOverlayEnabledEventArgs> OnOverlayEnabledRequiredByDedicatedExtension;
        /// <summary>
        /// Raised whenever SetOverlayEnabled actually changes the value, whatever the notify flag
        /// says.
        /// </summary>
        public event EventHandler<GameSettingsToggleableSettingChangedEventArgs> OnOverlayEnablementChanged;
        public event EventHandler<GameSettingsToggleableSettingChangedEventArgs> OnAutoLaunchEnablementChanged;

        #endregion

        #region Consts

        /// <summary>
        /// Name of the database folder under the settings folder; the clone uses the same name with
        /// a "clone_" prefix.
        /// </summary>
        private const string kDBName = "game_settings.db";
        private const int kDBSchemaVersion = 1;

        #endregion

        #region Members

        private LevelDBStorage _storage;

        private GamesSettingsManagerExtensions _extensionsHandler;
        private GamesSettingsManagerHotkeys _hotkeysHandler;
        private IGameDetectionProvider _gameDetectionProvider;
        /// <summary>
        /// Class ids already reported as obsolete by GetAllSettings, so the warning is logged once
        /// per id for the life of this instance rather than on every call.
        /// </summary>
        private HashSet<int> _removedGameIds = new HashSet<int>();
        #endregion

        #region Interface

        public IGamesSettingsManagerHotkeys Hotkeys => _hotkeysHandler;


        #endregion

        #region C'tor, D'tor

        /// <summary>
        /// With copyStorage true the manager opens a copy of the database, leaving the live one
        /// untouched by its writes; if copying fails it falls back to the live database name.
        /// </summary>
        public GamesSettingsManager(IGameDetectionProvider gameDetectionProvider, bool copyStorage = false)
        {
            _gameDetectionProvider = gameDetectionProvider;
            var dbName = kDBName;
            if (copyStorage)
            {
                dbName = TemporarilyCloneDB();
            }

            _storage = new LevelDBStorage(new LevelDBStorage.Options
            {
                databaseName = dbName,
                folder = SettingsManager.IxneviaSettingsFolder,
                schemaVersion = kDBSchemaVersion,
            });
            
            this.CheckInitialized();

            // Both handlers are built after the storage so they share it, and they get this
            // manager to call back into it.
            _extensionsHandler = new GamesSettingsManagerExtensions(this, _storage);
            _hotkeysHandler = new GamesSettingsManagerHotkeys(this, _storage);

            // When the store does not exist, migration waits for extension data to be ready,
            // because PerformFirstTimeMigration begins by enabling the overlay for installed
            // extensions.
            if (!_storage.Exists())
            {
                LoginSession.Instance.OnExtensionDataManagerReady += OnExtensionDataManagerReady;
            }
            else
            {
                // For an existing store a failed check is only logged; the instance is still
                // built, and each later accessor returns null or false through its own
                // CheckInitialized call.
                if (!CheckInitialized())
                {
                    _logger.LogCritical("failed to initialize game settings storage!");
                    return;
                }
            }
        }

        /// <summary>
        /// Copies the database folder file by file into a sibling folder and returns the database
        /// name to open, either the clone's or, on failure, the original.
        /// </summary>
        private static string TemporarilyCloneDB()
        {
            try
            {
                DirectoryInfo originalPath = new DirectoryInfo(SettingsManager.IxneviaSettingsFolder + "\\" + kDBName);
                DirectoryInfo copyPath   = new DirectoryInfo(SettingsManager.IxneviaSettingsFolder + "\\" + "clone_" + kDBName);

                // CreateDirectory leaves an existing folder in place and CopyTo overwrites, so a
                // clone from an earlier run is refreshed rather than rejected.
                Directory.CreateDirectory(copyPath.FullName);

                foreach (var fi in originalPath.GetFiles())
                {
                    // Files whose name contains "LOCK" and files with a .log extension are not
                    // copied; the clone is built from the remaining files only.
                    if (fi.Name.Contains("LOCK") || fi.Extension == ".log")
                    {
                        continue;
                    }

                    // A file that fails to copy is logged and skipped, so a partial clone can
                    // still be returned and opened.
                    try
                    {
                        fi.CopyTo(System.IO.Path.Combine(copyPath.FullName, fi.Name), true);
                    }
                    catch (Exception e)
                    {
                        _logger.LogWarningEx("Failed to clone file DB", e);
                    }
                }
                return "clone_" + kDBName;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to copy DB", e);
                // A failure while listing or creating the folders falls back to the live database
                // name.
                return kDBName;
            }
        }

        #endregion

        ~GamesSettingsManager()
        {
        }

        #region Setup

        /// <summary>
        /// Unsubscribes before migrating so the migration runs once even if the session raises the
        /// event again.
        /// </summary>
        private void OnExtensionDataManagerReady(object sender, EventArgs e)
        {
            LoginSession.Instance.OnExtensionDataManagerReady -= OnExtensionDataManagerReady;
            PerformFirstTimeMigration();
        }

        #endregion

        #region Private Methods (Utils)

        /// <summary>
        /// New records start with the overlay and the FPS counter both off and no detection flags;
        /// callers then decide overlay enablement and fill in metadata.
        /// </summary>
        private GameSettings CreateNewGameSettings(int gameClassId)
        {
            return new GameSettings
            {
                meta =
                {
                    ClassId = gameClassId,
                    WasGameDetected = false,
                    ManuallyAdded = false
                },
                OverlayDisabled = true,
                OverlayDisabledModifiedByUser = false,
                fpsSettings =
                {
                    Disabled = true,
                    Location = eIndicationPosition.Disabled
                }
            };
        }

        /// <summary>
        /// Gets settings for a single game, (returns null if the game doesn't exist)
        /// </summary>
        public GameSettings GetGame(int gameClassId)
        {
            if (!CheckInitialized())
            {
                return null;
            }

            // The key is the class id's decimal string, so class id 42 is read from key "42".
            string gameSettingsString = _storage.Get(gameClassId.ToString());
            if (gameSettingsString == null)
            {
                return null;
            }

            GameSettings gameSettings = JsonUtils.TryDeserializing<GameSettings>(gameSettingsString);
            if (gameSettings == null)
            {
                return null;
            }

            // An exception while building game info makes the whole lookup return null; when no
            // user is logged in, game info is just null and the settings are still returned.
            try
            {
                gameSettings.gameInfo = GenerateGameInfo(gameSettings);
                return gameSettings;
            }
            catch
            {
                return null;
            }
        }

        public List<GameSettings> GetAllGames()
        {
            if (!CheckInitialized())
            {
                return null;
            }

            var allGames = new List<GameSettings>();
            // Iterating the storage yields every key; non-numeric keys such as "hotkeys", ids of
            // zero or below, and records that fail to deserialize are skipped.
            foreach (var record in _storage)
            {
                if (!int.TryParse(record.Key, out var gameClassId))
                    continue;

                if (gameClassId <= 0)
                    continue;

                var game = JsonUtils.TryDeserializing<GameSettings>(record.Value);
                if (game == null)
                    continue;

                // Unlike GetAllSettings, games whose info cannot be resolved are kept, with a null
                // gameInfo.
                game.gameInfo = GenerateGameInfo(game);
                allGames.Add(game);
            }

            return allGames;
        }

        public GamesSettings GetAllSettings()
        {
            if (!CheckInitialized())
            {
                return null;
            }

            // Hotkeys starts as an empty list so the result is usable even when the store has no
            // "hotkeys" record.
            var settings = new GamesSettings
            {
                Games = new Dictionary<int, GameSettings>(),
                Hotkeys = new List<Hotkey>()
            };

            foreach (var multiSettingsItem in _storage)
            {
                // Game setting
                if (Int32.TryParse(multiSettingsItem.Key, out int gameClassId) && gameClassId > 0)
                {
                    var game = JsonUtils.TryDeserializing<GameSettings>(multiSettingsItem.Value);
                    if (game == null)
                        continue;

                    game.gameInfo = GenerateGameInfo(game);
                    // A null gameInfo means nobody is logged in or the games manager does not know
                    // this class id; such games are left out of the result but stay in storage.
                    if (game.gameInfo == null)
                    {
                        if (_removedGameIds.Add(game.meta.ClassId))
                        {
                            _logger.LogWarning($"game setting '{game.meta.ClassId}' " +
                                $"({game.meta.LauncherPath}) obsolete (game info removed?) ");
                        }
                        continue;
                    }

                    // The dictionary is keyed by the ClassId stored inside the record, not by the
                    // storage key.
                    settings.Games.Add(game.meta.ClassId, game);
                }
                // Hotkey setting
                else if (multiSettingsItem.Key == "hotkeys")
                {
                    var hotkeys = JsonUtils.TryDeserializing<List<Hotkey>>(multiSettingsItem.Value);
                    // A hotkeys record that fails to deserialize yields an empty list rather than
                    // null.
                    settings.Hotkeys = hotkeys ?? new List<Hotkey>();
                }
            }

            return settings;
        }

        #endregion

        #region Public Methods

        public bool SetFPSEnabled(int gameClassId, bool enabled, bool notify = true)
        {
            var gameSettings = GetGame(gameClassId);
            if (gameSettings == null)
                return false;

            // Disabled holds the inverse of enabled, so equality here means nothing to change:
            // enabled true with Disabled false returns true with no write and no event. False
            // comes only from a missing game or a failed save.
            if (gameSettings.fpsSettings.Disabled == !enabled)
                return true;

            gameSettings.fpsSettings.Disabled = !enabled;
            if (!SetGame(gameSettings))
                return false;

            TriggerGameSettingsModified(notify, gameSettings);
            return true;
        }

        public bool SetFPSLocation(int gameClassId, eIndicationPosition location, bool notify = true)
        {
            var gameSettings = GetGame(gameClassId);
            if (gameSettings == null)
                return false;

            // Same no-op rule as SetFPSEnabled: an unchanged location returns true with no write
            // and no event.
            if (gameSettings.fpsSettings.Location == location)
                return true;

            gameSettings.fpsSettings.Location = location;
            if (!SetGame(gameSettings))
                return false;

            TriggerGameSettingsModified(notify, gameSettings);
            return true;
        }

        public bool SetOverlayEnabled(int gameClassId, bool enabled, bool notify = true, bool userGesture = false)
        {
            var gameSettings = GetGame(gameClassId);
            if (gameSettings == null)
                return false;

            if (gameSettings.OverlayDisabled == !enabled)
                return true;

            // The user-modified flag is sticky: a user gesture sets it, and later calls without
            // one leave it set rather than clearing it.
            gameSettings.OverlayDisabledModifiedByUser |= userGesture;
            gameSettings.OverlayDisabled = !enabled;
            if (!SetGame(gameSettings))
                return false;

            TriggerGameSettingsModified(notify, gameSettings);
            // The toggle event fires regardless of notify, so enablement listeners hear every
            // actual change.
            TriggerToggleableSettingChanged(gameClassId, ToggleableSetting.Overlay, enabled);
            return true;
        }

        public bool SetAppAutoLaunch(int gameClassId, string extensionId, bool enabled, bool notify = true)
        {
            var gameSettings = GetGame(gameClassId);
            if (gameSettings == null)
                return false;

            // The extensions handler reports whether it changed the record, and only then is it
            // saved and events raised; the save result is not checked, and the method returns true
            // whenever the game exists.
            if (_extensionsHandler.SetAppAutoLaunch(gameSettings, extensionId, enabled))
            {
                SetGame(gameSettings);
                TriggerGameSettingsModified(notify, gameSettings);
                TriggerToggleableSettingChanged(gameClassId, ToggleableSetting.AutoLaunch, enabled, extensionId);
            }

            return true;
        }

        public IxneviaExtensionHotKey AddExtensionHotkey(string name, string uid, HotKeysSettings keys)
        {
            return _hotkeysHandler.AddExtensionHotkey(name, uid, keys);
        }

        public GamesSettingsSetResult DeleteExtensionsHotkey(string name, string uid)
        {
            // Wraps the single name in a list and takes the batch path.
            return DeleteExtensionsHotkeys(new List<string> { name }, uid);
        }

        public GamesSettingsSetResult DeleteExtensionsHotkeys(IEnumerable<string> hotkeyNames, string uid)
        {
            // Deleting rewrites the whole store: all settings are loaded, the handler edits them
            // through ref, and SetAllSettings writes the hotkeys and every game record back.
            var settings = GetAllSettings();
            _hotkeysHandler.DeleteExtensionHotkeys(ref settings, hotkeyNames, uid);
            return SetAllSettings(settings);
        }

        public List<Hotkey> GetGlobalHotkeys()
        {
            return _hotkeysHandler.GetGlobalHotkeys();
        }

        private GamesSettingsSetResult SetGlobalHotkeys(List<Hotkey> hotkeys)
        {
            return _hotkeysHandler.SetGlobalHotkeys(hotkeys);
        }

        public GamesSettingsSetResult SetGlobalHotkey(Hotkey newHotkey, bool overwrite = false)
        {
            return _hotkeysHandler.SetGlobalHotkey(newHotkey, false, overwrite);
        }

        public GamesSettingsSetResult SetGameHotkey(int gameId, Hotkey newHotkey, bool overwrite = false)
        {
            // The handler loads and edits the game record through the out parameter; saving it is
            // left to this method, which does so only when the handler reports success.
            var result = _hotkeysHandler.SetGameHotkey(out GameSettings gameSettings, gameId, newHotkey, overwrite);
            if (!result.Success)
                return result;

            if (!SetGame(gameSettings))
                return new GamesSettingsSetResult(gameId, false, "Failed to save game settings");

            return result;
        }

        public GamesSettingsSetResult DeleteGameHotkey(int gameId, Hotkey hotkey)
        {
            var gameSettings = GetGame(gameId);
            // Matches by OriginEqual rather than by reference; the null-conditionals make a
            // missing game or a game with no hotkey list report "Hotkey not found".
            var existingHotkey = gameSettings?.Hotkeys?.FirstOrDefault(key => key.OriginEqual(hotkey));
            if (existingHotkey == null)
                return new GamesSettingsSetResult(gameId, false, "Hotkey not found");

            gameSettings.Hotkeys.Remove(existingHotkey);
            if (!SetGame(gameSettings))
                return new GamesSettingsSetResult(gameId, false, null);

            return new GamesSettingsSetResult(gameId, true, null);
        }

        public GamesSettingsSetResult RestoreBuiltInHotkeys(List<IxneviaHotKey> builtInHotkeys)
        {
            // The handler builds the full settings to restore, and all of it, every game record
            // included, is written back through SetAllSettings.
            _hotkeysHandler.RestoreBuiltInHotkeys(out GamesSettings settings, builtInHotkeys);
            return SetAllSettings(settings);
        }

        public void SetGameUndetected(int gameClassId, bool notify = true)
        {
            var gameSettings = GetGame(gameClassId);
            if (gameSettings == null)
                return;

            // Only a record currently marked detected is changed; the save result is ignored and
            // the modified event still follows when notify is true.
            if (!gameSettings.meta.WasGameDetected)
                return;

            gameSettings.meta.WasGameDetected = false;
            SetGame(gameSettings);
            TriggerGameSettingsModified(notify, gameSettings);
        }

        public GameSettings UndetectedGame(int gameClassId, bool notify = true)
        {
            // Resolves the first GameInfo for the class id from the login session's games manager;
            // a null result makes the overload return null.
            var game = LoginSession.Instance.GamesManager.GetFirstGameInfoByClassId(gameClassId);
            return UndetectedGame(game, notify);
        }

        public void EnableOverlayForExtension(ExtensionData extension, bool notify = true)
        {
            _extensionsHandler.EnableOverlayForExtension(extension, notify);
        }

        public bool EnableOverlayForExtension(ExtensionData extension, int gameClassId, bool simulateUserGesture, bool showUserNotification)
        {
            // Ensures a record exists, creating one if needed, without raising the modified event.
            var gameSettings = UndetectedGame(gameClassId, false);
            if (gameSettings == null)
            {
                _logger.LogWarning("failed to detect the game {0}", gameClassId);
                return false;
            }

            // An overlay that is already enabled counts as success, and no notification event is
            // raised.
            if (!gameSettings.OverlayDisabled)
                return true;

            // simulateUserGesture is passed as userGesture, so it can mark the overlay setting as
            // user-modified; the return value is not checked.
            SetOverlayEnabled(gameClassId, true, true, simulateUserGesture);
            if (showUserNotification)
            {
                var game = LoginSession.Instance.GamesManager.GetFirstGameInfoByClassId(gameClassId);
                TriggerOverlayEnabledByExtension(extension, game);
            }

            return true;
        }

        public bool RemoveGame(int gameClassId)
        {
            var gameSettings = GetGame(gameClassId);
            if (gameSettings == null)
                return false;

            return RemoveGame(gameSettings);
        }

        public GameSettings GameDetected(GameInfo game, bool autoAddedByProcessDetection, bool manuallyAdded, string launcherPath, string launcherParams, string processPath, bool fromMigration = false)
        {
            if (game == null)
                return null;

            // Null games, non-game processes and games that are not injectable never get a record.
            if (SkipCreateGameSetting(game))
                return null;

            int gameClassId = game.GetGameClassId();
            var gameSettings = GetGame(gameClassId);
            if (gameSettings == null)
            {
                gameSettings = CreateNewGameSettings(gameClassId);
                // A new record from normal detection gets the overlay only if an extension targets
                // the game; a migrated record takes its overlay and FPS state from
                // HandleMigratedGame instead.
                if (!fromMigration)
                {
                    CalculateOverlayEnablement(gameSettings);
                }
                else
                {
                    HandleMigratedGame(gameSettings);
                }
            }

            // The metadata below is overwritten on every detection, for new and existing records
            // alike, so the latest launch details replace older ones.
            gameSettings.meta.Id = game.ID;
            gameSettings.meta.WasAutoAddedByProcessDetection = autoAddedByProcessDetection;
            gameSettings.meta.ManuallyAdded = manuallyAdded;
            gameSettings.meta.WasGameDetected = true;
            gameSettings.meta.LastTimeVerified = DateTime.Now;
            gameSettings.meta.LauncherPath = launcherPath;
            // ProcessPath is kept only when it differs from the launcher path: launcher "a.exe"
            // with process "a.exe" stores null, while process "b.exe" stores "b.exe".
            gameSettings.meta.ProcessPath = processPath != launcherPath ? processPath : null;
            // Null or empty parameters are stored as null.
            gameSettings.meta.LauncherCommandLineParams = !string.IsNullOrEmpty(launcherParams) ? launcherParams : null;

            // Only detections flagged as auto-added by process detection count as a play; other
            // calls leave the statistics untouched.
            if (autoAddedByProcessDetection)
            {
                gameSettings.statistics.LocalPlayTimes++;
                gameSettings.statistics.LastPlayTime = DateTime.Now;
            }

            // The save result is ignored and the modified event fires unconditionally, even when
            // the record already existed.
            _logger.LogInfo("New detected game added to game settings storage: {0}", gameClassId);
            SetGame(gameSettings);
            OnGameSettingsModified?.Invoke(this, new GameSettingsEventArgs(gameSettings));
            return gameSettings;
        }

        public GameSettings UndetectedGame(GameInfo game, bool notify = true)
        {
            if (game == null)
                return null;

            if (SkipCreateGameSetting(game))
                return null;

            int gameClassId = game.GetGameClassId();
            var gameSettings = GetGame(gameClassId);
            if (gameSettings != null)
                return gameSettings;

            // The detection provider first gets a chance to detect the game and write its own
            // record; if that produced one, it is returned instead of creating an undetected
            // record.
            if (_gameDetectionProvider.DetectGame(gameClassId))
            {
                gameSettings = GetGame(gameClassId);
                if (gameSettings != null)
                    return gameSettings;
            }

            // The fallback record is marked undetected and gets its overlay state from targeted
            // extensions, like a new detected game.
            gameSettings = CreateNewGameSettings(gameClassId);
            gameSettings.meta.WasGameDetected = false;
            _logger.LogInfo("New undetected game added to game settings storage: {0}", gameClassId);
            CalculateOverlayEnablement(gameSettings);
            SetGame(gameSettings);

            if (notify)
            {
                OnGameSettingsModified?.Invoke(this, new GameSettingsEventArgs(gameSettings));
            }

            return gameSettings;
        }

        public bool RemoveGame(GameSettings game)
        {
            if (!CheckInitialized())
                return false;

            if (game == null)
                return false;

            // Deletes the key built from the record's ClassId and returns the storage's own
            // result.
            return _storage.Delete(game.meta.ClassId.ToString());
        }

        public void TriggerOverlayEnabledByExtension(ExtensionData extensionData, GameInfo game)
        {
            OnOverlayEnabledByExtension?.Invoke(this, new GameSettingsOverlayEnabledEventArgs(extensionData, game));
        }

        public void TriggerOverlayEnabledRequiredByExtension(ExtensionData extensionData, GameTargetingData gameTargetingData)
        {
            // During a startup install with targeting data, the overlay is enabled directly for
            // each targeted game and no event is raised; otherwise, including a null targeting
            // data at startup, listeners get the event with no game attached.
            if (extensionData.IsBeingInstalledOnStartup && gameTargetingData != null)
            {
                foreach (int gameId in gameTargetingData.GameIDs)
                {
                    SetOverlayEnabled(gameId, true, true, false);
                }
                return;
            }

            OnOverlayEnabledRequiredByExtension?.Invoke(this, new GameSettingsOverlayEnabledEventArgs(extensionData, null));
        }

        public void TriggerOverlayEnabledRequiredByDedicatedExtension(ExtensionData extensionData, GameInfo game)
        {
            // Same startup shortcut for an extension dedicated to a single game, enabling that
            // game's overlay directly.
            if (extensionData.IsBeingInstalledOnStartup)
            {
                SetOverlayEnabled(game.GetGameClassId(), true, true, false);
                return;
            }

            OnOverlayEnabledRequiredByDedicatedExtension?.Invoke(this, new GameSettingsOverlayEnabledEventArgs(extensionData, game));
        }

        #endregion

        #region Private Methods (Migration)

        #region First Time Migration

        /// <summary>
        /// Runs once on a fresh store: first enables overlays for games targeted by installed
        /// extensions, then imports the older installed-games list through GameDetected with
        /// fromMigration true.
        /// </summary>
        private void PerformFirstTimeMigration()
        {
            // Extension games
            _extensionsHandler.EnableOverlayForExistingExtensions();

            // Manual games
            var manuallyAddedGames = SettingsBL.StaticGeneral.InstalledGames.Value;
            // An empty old list ends the migration here, after the extension step and before the
            // storage check.
            if (manuallyAddedGames.Count <= 0)
                return;

            _logger.LogInfo("migrating existing installed games from the old XML repository to the new games settings db");

            if (!_storage.InitializationCheck())
            {
                _logger.LogError("failed to create the game settings db");
                return;
            }

            // Each game is migrated in its own try block, so one failure is logged and the rest
            // continue.
            foreach (var installedGame in manuallyAddedGames)
            {
                try
                {
                    var gameSettings = this.GameDetected(
                        installedGame.GameInfo,
                        installedGame.WasAutoAddedByProcessDetection,
                        installedGame.ManuallyAdded,
                        installedGame.LauncherPath,
                        installedGame.LauncherCommandLineParams,
                        installedGame.ProcessPath,
                        fromMigration: true
                    );

                    if (gameSettings != null)
                    {
                        _logger.LogInfo("migrating game settings for {0}", installedGame.GameInfo.ToString());
                    }
                }
                catch (Exception e)
                {
                    _logger.LogErrorEx("failed to migrate an installed game", e);
                }
            }
        }

        /// <summary>
        /// Handle the new overlay/fps settings for a game from manual game
        /// detection that was migrated from the old logic.
        /// </summary>
        private void HandleMigratedGame(GameSettings gameSettings)
        {
            // Migrated games always get the overlay on; the FPS counter is turned on, at the old
            // global screen location, only when the old global FPS monitor setting was on,
            // otherwise it stays off from CreateNewGameSettings.
            gameSettings.OverlayDisabled = false;
            if (SettingsBL.StaticGeneral.BenchmarksSettingsPage_IsFPSMonitorEnabled.Value)
            {
                gameSettings.fpsSettings.Disabled = false;
                gameSettings.fpsSettings.Location = SettingsBL.StaticGeneral.BenchmarksSettingsPage_FPSMonitorOnScreenLocation.Value;
            }
        }

        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds display data by looking up the stored class id in the games manager, recomputed
        /// on every read; returns null when nobody is logged in or the class id is unknown.
        /// </summary>
        private GameSettings.GameInfo GenerateGameInfo(GameSettings settings)
        {
            if (settings == null)
                return null;

            if (LoginSession.Instance.GamesManager == null) // happens when player is not logged in.
                return null;

            var currentlyPlayedGame = LoginSession.Instance.GamesManager?.GetCurrentlyPlayedGame();

            var game = LoginSession.Instance.GamesManager.GetFirstGameInfoByClassId(settings.meta.ClassId);
            if (game == null)
                return null;

            // CurrentlyPlayed compares class ids, so any game sharing the class of the one being
            // played counts as played.
            bool currentlyPlayed = currentlyPlayedGame != null && game.GetGameClassId() == currentlyPlayedGame.GetGameClassId();
            // Supported follows the same injectable rule that SkipCreateGameSetting uses to refuse
            // new records.
            var newGameInfo = new GameSettings.GameInfo
            {
                ClassId = settings.meta.ClassId,
                Name = game.GameTitle,
                DisplayName = game.DisplayName,
                ShortName = game.ShortTitle,
                Genres = game.GameGenres,
                CurrentlyPlayed = currentlyPlayed,
                Supported = game.InjectionDecision == eGamelistInjectionDecision.Injectable
            };

            var launchers = LoginSession.Instance.GamesManager.GetGameLaunchersByClassId(settings.meta.ClassId);
            // LauncherIds is set only when the game has launchers; otherwise it keeps the default
            // of the GameInfo type.
            if (launchers.Count > 0)
            {
                newGameInfo.LauncherIds = launchers.Select(launcher => launcher.ID).ToArray();
            }

            return newGameInfo;
        }

        /// <summary>
        /// Update the game settings object in the db. Does NOT update : 
        /// - launcher path "meta.LauncherPath" (requires Localization)
        /// - game setting comparison "GetGame(...) == gameSettings". (requires Localization)
        /// </summary>
        /// <param name="gameSettings">new version that will overwrite the old one</param>
        /// <returns>True iff everything was a success</returns>
        private bool SetGame(GameSettings gameSettings)
        {
            if (!CheckInitialized())
            {
                return false;
            }

            string jsonSettings = JsonUtils.TrySerializing(gameSettings);
            if (jsonSettings == null)
            {
                return false;
            }

            // A record is stored under its meta.ClassId, so saving an object whose ClassId was
            // changed writes a new key and leaves the old one in place.
            return _storage.Put(gameSettings.meta.ClassId.ToString(), jsonSettings);
        }

        /// <summary>
        /// Convert the given GamesSettings struct to a more convenient form by adding each game separately into the storage
        /// </summary>
        /// <returns> Returns true if the combination of all the operations were successful.
        /// NOTE: operations are not atomic so that partial or total failure can result in some settings have been overwritten.</returns>
        private GamesSettingsSetResult SetAllSettings(GamesSettings settings)
        {
            if (settings == null)
            {
                _logger.LogError("Cannot set null GameSettings");
                return new GamesSettingsSetResult(0, false, "null GameSettings");
            }

            // Hotkeys are written before the games, and every game is attempted even after an
            // earlier failure.
            GamesSettingsSetResult hotkeyResult = SetGlobalHotkeys(settings.Hotkeys);
            List<GamesSettingsSetResult> gamesResults = new List<GamesSettingsSetResult>();
            foreach (var game in settings.Games.Values)
            {
                if (!SetGame(game))
                {
                    gamesResults.Add(new GamesSettingsSetResult(game.meta.ClassId, false, null));
                }
            }
            // A hotkey failure outranks game failures; otherwise the first failed game's result is
            // returned, and overall results use class id 0.
            if (!hotkeyResult.Success)
            {
                return new GamesSettingsSetResult(0, false, hotkeyResult.Error);
            }
            if (gamesResults.Any(result => !result.Success))
            {
                return gamesResults.First(result => !result.Success);
            }

            return new GamesSettingsSetResult(0, true, null);
        }
        #endregion

        #region Validations

        private bool CheckInitialized()
        {
            // Every public read or write passes through this check first, so an unusable store
            // turns calls into null or false results.
            return _storage.InitializationCheck();
        }

        #endregion

        #region Handle events

        private void TriggerGameSettingsModified(bool notify, GameSettings settings)
        {
            // The notify flag gates only this event; toggle events are raised separately.
            if (!notify)
                return;

            OnGameSettingsModified?.Invoke(this, new GameSettingsEventArgs(settings));
        }

        private void TriggerToggleableSettingChanged(int gameClassId, ToggleableSetting toggleableSetting, bool enabled, string app = null)
        {
            var args = new GameSettingsToggleableSettingChangedEventArgs(gameClassId, toggleableSetting, enabled, app);
            // Each toggleable setting has its own event; any other value is logged and no event
            // fires.
            switch (toggleableSetting)
            {
                case ToggleableSetting.Overlay:
                    OnOverlayEnablementChanged?.Invoke(this, args);
                    break;
                case ToggleableSetting.AutoLaunch:
                    OnAutoLaunchEnablementChanged?.Invoke(this, args);
                    break;
                default:
                    _logger.LogError("Unsupported ToggleableSetting changed");
                    break;
            }
        }

        private void CalculateOverlayEnablement(GameSettings gameSettings)
        {
            // Enable overlay default setting.
            gameSettings.OverlayDisabled = true;

            // The overlay starts disabled and is turned on only when an extension targets this
            // game.
            if (_extensionsHandler.DoesGameHaveTargetedExtension(gameSettings))
            {
                gameSettings.OverlayDisabled = false;
            }
        }

        /// <summary>
        /// Returns true, meaning no record should be created, for a null game, a process that is
        /// not a game process, or a game not marked injectable.
        /// </summary>
        private bool SkipCreateGameSetting(GameInfo gameInfo)
        {
            if (gameInfo == null)
            {
                return true;
            }

            if (gameInfo.Type != eProcessType.GameProcess)
            {
                return true;
            }

            return gameInfo.InjectionDecision != eGamelistInjectionDecision.Injectable;
        }
        #endregion
    }
}
