/*
 * Stores and edits hotkeys in two places: a global list kept as one JSON array under a single
 * LevelDB key, and per-game lists on the GameSettings objects that GamesSettingsManager hands out.
 * The global list is read by deserializing the stored JSON and saved by serializing the whole list
 * back, so every edit follows a read, change, write cycle. Extension hotkeys are built from
 * manifest settings and validated. A binding already used by another origin leaves them
 * unassigned, and they then go either to their targeted games or to the global list. Each
 * placement, change or removal raises HotkeySet, HotkeyChanged or HotkeyRemoved.
 */
using Newtonsoft.Json;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.BL.Interfaces.Settings;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Leveldb;
using IxneVia.Client.BL.Managers.NewSettings;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// Handles manipulation of hotkeys on <see cref="GamesSettingsManager"/>
    /// </summary>
    internal class GamesSettingsManagerHotkeys : IGamesSettingsManagerHotkeys
    {
        #region Events

        /// <summary>
        /// The first argument is null for a global hotkey and the game's ClassId for a game hotkey.
        /// </summary>
        public event Action<int?, Hotkey> HotkeySet;
        public event Action<Hotkey> HotkeyRemoved;
        /// <summary>
        /// The int argument is null for a global hotkey. For a game hotkey it is the id or ClassId
        /// the caller used. Listeners get the new hotkey, not the one it replaces.
        /// </summary>
        public event Action<int?, Hotkey> HotkeyChanged;

        #endregion Events

        /// <summary>
        /// The fields must be assigned before InitStorage, because InitStorage reads and writes
        /// through _storage.
        /// </summary>
        public GamesSettingsManagerHotkeys(GamesSettingsManager gamesSettingsMgr, LevelDBStorage storage)
        {
            _settingsManager = gamesSettingsMgr;
            _storage = storage;

            // Seeds an empty global list when nothing can be read, so later reads find a list.
            InitStorage();
        }

        /// <summary>
        /// Find a specific hotkey for a specific game or global - return the hotkey if it was found
        /// </summary>
        /// <param name="name"> hotkey name </param>
        /// <param name="extensionId"> extension id </param>
        /// <returns>hotkey if found</returns>
        public Hotkey FindHotkey(string name, string extensionId)
        {
            // When no game is running this is null, and the loop below searches every game.
            var gameClassId = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame()?.GetGameClassId();
            var settings = _settingsManager.GetAllSettings();
            // The global match is found first but used only if no game has its own copy.
            var hotkeyFoundInGlobal = settings.Hotkeys.FirstOrDefault((key) => key.OriginEqual(extensionId, name));

            Hotkey foundGameHotKey = null;

            // The loop stops at the first game that has the hotkey. When a game is running, only
            // that game is considered, so other games' copies are never returned.
            foreach (GameSettings value in settings.Games.Values)
            {
                if (gameClassId != null && value.meta.ClassId != gameClassId)
                    continue;
                foundGameHotKey = value.Hotkeys.FirstOrDefault((key) => key.OriginEqual(extensionId, name));
                if (foundGameHotKey != null)
                    break;
            }

            // A game-specific copy takes priority over the global one with the same origin.
            return foundGameHotKey ?? hotkeyFoundInGlobal;
        }

        /// <summary>
        /// Sets hotkeys to be global. used when setting build in hotkeys - should not be called outside
        /// </summary>
        internal GamesSettingsSetResult SetGlobalHotkeys(List<Hotkey> hotkeys)
        {
            string hotkeysJson = JsonUtils.TrySerializing(hotkeys);
            // A null or empty serialization is treated as failure, and nothing is written.
            if (string.IsNullOrEmpty(hotkeysJson))
            {
                return new GamesSettingsSetResult(default, false, error: "Hotkeys serialization failure");
            }

            // Replaces the whole stored global list, not just changed entries.
            _storage.Put(kGlobalHotkeysKey, hotkeysJson);

            return new GamesSettingsSetResult(default, true);
        }

        /// <summary>
        /// Sets a specific hotkey as a global hotkey
        /// </summary>
        /// <param name="newHotkey">  hotkey to set  </param>
        /// <param name="assignOnConflict">
        /// whether or not to reassign the hotkey if a game hotkey in any game uses the same keybind
        /// </param>
        /// <param name="overwrite">
        /// whether or not to reassign the hotkey if OriginEqual(Old.Console.Show,New.Console.Show) and old hotkey != new hotkey
        ///  </param>
        /// <returns></returns>
        internal GamesSettingsSetResult SetGlobalHotkey(
                Hotkey newHotkey,
                bool assignOnConflict = false,
                bool overwrite = false
            )
        {
            // Null here means the storage is not initialized or the stored JSON could not be
            // deserialized.
            var globalHotkeys = GetGlobalHotkeys();
            if (globalHotkeys == null)
            {
                _logger.LogError("Global hotkeys not found");
                return new GamesSettingsSetResult(default, false, error: "Global hotkeys missing");
            }

            Hotkey originalHotkey = globalHotkeys.FirstOrDefault(key => key.OriginEqual(newHotkey));
            // Without overwrite, re-setting the same origin with the same binding, or with both
            // copies unassigned, succeeds without writing or raising events.
            if (!overwrite && originalHotkey != null)
            {
                if (originalHotkey.BindingEqual(newHotkey) || originalHotkey.IsUnassigned && newHotkey.IsUnassigned)
                    return new GamesSettingsSetResult(default, success: true);
            }

            // Another origin holding the same binding in the global list always blocks the set,
            // even with assignOnConflict or overwrite.
            var conflictingHotkey = globalHotkeys.FirstOrDefault(key
                => key.BindingEqual(newHotkey) && !key.OriginEqual(newHotkey));

            if (conflictingHotkey != null)
            {
                // A conflicting hotkey with no ExtensionUID is reported under the platform name.
                var conflictingHotkeyUid = conflictingHotkey.ExtensionUID ?? "Ixnevia Platform";
                return new GamesSettingsSetResult(default, false, error: "Hotkey used by " + conflictingHotkeyUid);
            }

            var gameSettings = _settingsManager.GetAllGames();

            // With assignOnConflict, game hotkeys that share the binding are left as they are and
            // do not block the set.
            if (!assignOnConflict)
            {
                var conflictingGameHotkeys = FindConflictingGameHotkeys(newHotkey, gameSettings);
                if (conflictingGameHotkeys.Count > 0)
                {
                    return DetermineConflictError(conflictingGameHotkeys);
                }
            }

            // Removes the old global copy and every game-level copy of this origin, so the new
            // hotkey becomes its only instance. HotkeyChanged is raised inside for copies whose
            // binding differs.
            DeleteGlobalHotkeyInstances(newHotkey, globalHotkeys, gameSettings);

            globalHotkeys.Add(newHotkey);
            HotkeySet?.Invoke(null, newHotkey);
            // globalHotkeys is the deserialized list, so the add only takes effect once it is
            // written back here.
            return SetGlobalHotkeys(globalHotkeys);
        }

        public List<Hotkey> GetGlobalHotkeys()
        {
            if (!CheckInitialized())
                return null;

            // Each call deserializes a new list. Changing the returned list has no effect on
            // storage until it is passed to SetGlobalHotkeys.
            return JsonUtils.TryDeserializing<List<Hotkey>>(_storage.Get(kGlobalHotkeysKey));
        }

        /// <summary>
        /// Sets a specific hotkey for a specific game
        /// </summary>
        /// <param name="gameId"></param>
        /// <param name="newHotkey"></param>
        /// <param name="overwrite"></param>
        /// <returns></returns>
        internal GamesSettingsSetResult SetGameHotkey(out GameSettings settings, int gameId, Hotkey newHotkey,
            bool overwrite = false)
        {
            // The out parameter hands the caller the same settings object that this method edits
            // in place.
            settings = _settingsManager.GetGame(gameId);

            if (settings == null)
                return new GamesSettingsSetResult(gameId, false, error: $"Game settings for {gameId} do not exist");

            // A game whose list was never created gets an empty one, so the searches and Add below
            // work.
            if (settings.Hotkeys == null)
                settings.Hotkeys = new List<Hotkey>();

            // May be null, which is why the global lookups below use null-conditional access.
            var globalHotkeys = GetGlobalHotkeys();

            var originHotkey = settings.Hotkeys.FirstOrDefault(key => key.OriginEqual(newHotkey));
            var originGlobalHotkey = globalHotkeys?.FirstOrDefault(key => key.OriginEqual(newHotkey));
            var equalGlobalHotkey = globalHotkeys?.FirstOrDefault(key => key.Equals(newHotkey));

            if (!overwrite)
            {
                // Without overwrite, two cases need no change: the game already has an equal copy,
                // or the game has no copy and an equal hotkey exists globally.
                if (originHotkey?.Equals(newHotkey) == true || (originHotkey == null && equalGlobalHotkey != null))
                    return new GamesSettingsSetResult(gameId, true);
            }

            // A conflict is either another origin in this game with the same binding, or a global
            // hotkey whose binding applies in this game (see
            // GlobalHotkeyConflictingWithGameHotkey).
            var conflictingHotkey = settings.Hotkeys.FirstOrDefault(key => key.BindingEqual(newHotkey) && !key.OriginEqual(newHotkey))
                    ?? GlobalHotkeyConflictingWithGameHotkey(newHotkey, settings);

            if (conflictingHotkey != null)
            {
                // If the origin already existed in the game or globally, an explicit rebinding
                // onto a taken key fails. Otherwise it is a new hotkey, which is kept but stored
                // as unassigned and reported.
                if (originHotkey != null || originGlobalHotkey != null)
                {
                    var conflictingHotkeyUid = conflictingHotkey.ExtensionUID ?? "Ixnevia Platform";
                    return new GamesSettingsSetResult(settings.meta.ClassId, false,
                        error: "Hotkey is already used by " + conflictingHotkeyUid);
                }

                newHotkey.SetUnassigned();
                ReportHotkeyAutomaticallyUnassigned(newHotkey, conflictingHotkey, gameId);
            }

            // Must run before the list is edited, because IsHotkeyChanged compares newHotkey
            // against the stored copies.
            if (IsHotkeyChanged(newHotkey, gameId))
                HotkeyChanged?.Invoke(gameId, newHotkey);

            // When originHotkey is null this Remove finds nothing and returns false, so a new
            // hotkey is simply added.
            settings.Hotkeys.Remove(originHotkey);
            settings.Hotkeys.Add(newHotkey);

            HotkeySet?.Invoke(settings.meta.ClassId, newHotkey);
            return new GamesSettingsSetResult(settings.meta.ClassId, true);
        }

        internal IxneviaExtensionHotKey AddExtensionHotkey(string name, string uid,
            ODKAdapters.HotKeysSettings settings)
        {
            // Every action type other than toggle is mapped to custom.
            var hotkey = new Hotkey()
            {
                Name = name,
                ExtensionUID = uid,
                Title = settings.Title,
                IsPassThrough = settings.IsPassthrough,
                IsHold = settings.IsHold,
                ActionType = settings.ActionType == eHotKeyActionType.toggle ? HotKeyActionType.toggle : HotKeyActionType.custom,
                GameIDs = settings.GameIDs
            };

            // Without a default pretty name, the hotkey keeps no parsed key or modifiers.
            if (!string.IsNullOrEmpty(settings.DefaultHotkeyPrettyName))
            {
                hotkey.VirtualKeyCode = HotkeyUtils.ParseKeyFromString(settings.DefaultHotkeyPrettyName);
                hotkey.ModifierKeys = HotkeyUtils.ParseModifiersFromString(settings.DefaultHotkeyPrettyName);
            }

            if (!string.IsNullOrEmpty(settings.CustomModifier))
            {
                hotkey.CustomModifier = HotkeyUtils.ParseKeyFromString(settings.CustomModifier);
            }

            // The private overload validates, checks conflicts and places the hotkey; false there
            // makes this return null.
            if (!AddExtensionHotkey(hotkey))
                return null;

            // This returns null when the converted hotkey is not a IxneviaExtensionHotKey.
            var omHotkey = HotkeyUtils.ConvertHotkey(hotkey, settings.ActionType);
            return omHotkey as IxneviaExtensionHotKey;
        }

        /// <summary>
        /// Returns false only for an empty name or uid, and true even when nothing matched. The ref
        /// argument is only read and edited, never replaced.
        /// </summary>
        internal bool DeleteExtensionHotkey(ref GamesSettings gameSettings, string name, string uid)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(uid))
            {
                _logger.LogError("[DeleteExtensionHotkey] Empty name/uid");
                return false;
            }

            // Only the first matching copy is removed from each list, globally and per game.
            // HotkeyRemoved fires once for every copy removed.
            Hotkey existingHotkey = gameSettings?.Hotkeys?.FirstOrDefault(key => key.OriginEqual(uid, name));
            if (existingHotkey != null)
            {
                gameSettings?.Hotkeys?.Remove(existingHotkey);

                HotkeyRemoved?.Invoke(existingHotkey);
            }

            if (gameSettings?.Games != null)
            {
                foreach (var game in gameSettings.Games)
                {
                    existingHotkey = game.Value?.Hotkeys?.FirstOrDefault(key => key.OriginEqual(uid, name));
                    if (existingHotkey != null)
                    {
                        game.Value?.Hotkeys?.Remove(existingHotkey);

                        HotkeyRemoved?.Invoke(existingHotkey);
                    }
                }
            }

            return true;
        }

        internal bool DeleteExtensionHotkeys(ref GamesSettings gamesSettings, IEnumerable<string> hotkeyNames, string uid)
        {
            if (hotkeyNames == null)
            {
                _logger.LogError("[DeleteExtensionHotkeys] Missing names");
                return false;
            }

            // The result of each single deletion is ignored, so one empty name does not stop the
            // others.
            foreach (var hotkeyName in hotkeyNames)
            {
                DeleteExtensionHotkey(ref gamesSettings, hotkeyName, uid);
            }

            return true;
        }

        /// <summary>
        /// Edits the settings object returned through the out parameter in place. If that object or
        /// its global list is missing, nothing is changed.
        /// </summary>
        internal void RestoreBuiltInHotkeys(out GamesSettings gamesSettings,
            List<IxneviaHotKey> builtInHotkeys)
        {
            gamesSettings = _settingsManager.GetAllSettings();
            var globalHotkeys = gamesSettings?.Hotkeys;
            if (globalHotkeys == null)
                return;

            foreach (var builtInHotkey in builtInHotkeys)
            {
                // A built-in counts as present only when a global hotkey is flagged IsBuiltin and
                // matches its app id and name. A non-builtin copy with the same origin does not
                // stop it being restored.
                if (!globalHotkeys.Any((hotkey) =>
                        hotkey.IsBuiltin && hotkey.OriginEqual(builtInHotkey.AssociatedAppId, builtInHotkey.Name)))
                {
                    var restoredHotkey = HotkeyUtils.ConvertHotkey(builtInHotkey);
                    globalHotkeys.Add(restoredHotkey);
                    HotkeySet?.Invoke(null, restoredHotkey);
                }
            }

            // Built-in hotkeys of an extension that is unknown, disabled or not installed are
            // removed from the global list and from every game. This runs after the restore loop,
            // so such hotkeys are stripped again.
            foreach (var builtInAppId in Ixnevia.Extensions.Extensions.BuiltInAppIds)
            {
                var extensionData = LoginSession.Instance.ExtensionDataManager.GetExtension(builtInAppId);
                if (extensionData == null || !extensionData.IsEnabled || !extensionData.IsInstalled)
                {
                    globalHotkeys.RemoveAll((key) => key.ExtensionUID == builtInAppId);
                    foreach (var game in gamesSettings.Games.Values)
                    {
                        game?.Hotkeys?.RemoveAll((key) => key.ExtensionUID == builtInAppId);
                    }
                }
            }
        }

        private void AddHotkeyGlobally(Hotkey hotkey, bool overwrite = false)
        {
            // Always passes assignOnConflict and overwrite as true, so game conflicts are ignored
            // and the stored global copy is replaced. A conflict with another global origin still
            // fails and is only logged.
            var result = SetGlobalHotkey(hotkey, true, true);
            if (!result.Success)
            {
                _logger.LogError(
                    $"[AddExtensionHotkey] Failed to set hotkey {hotkey.Name} globally - {result.Error}");
            }
        }

        private void AddHotkeyToTargetGames(Hotkey hotkey, int[] targetedGameIDs, int[] allTargetedGameIDs,
            bool overwrite = false)
        {
            // Only games in allTargetedGameIDs are visited. Games outside it keep whatever copy
            // they have.
            var games = _settingsManager.GetAllGames().Where(game => allTargetedGameIDs.Contains(game.meta.ClassId));
            foreach (var game in games)
            {
                var owned = game.Hotkeys?.FirstOrDefault((key) => key.OriginEqual(hotkey));
                // Without overwrite, a game that already owns this origin is skipped. Because of
                // this, the removal below only happens when overwrite is true.
                if (!overwrite && owned != null)
                {
                    continue;
                }

                // A game in the full targeted set but not in the effective one loses its copy.
                // Example: the extension targets {1,2,3} and the hotkey's GameIDs are {2,9}. The
                // effective set is {2}, so game 2 is set and games 1 and 3 have their copies
                // deleted.
                if (!targetedGameIDs.Contains(game.meta.ClassId))
                {
                    if (owned != null)
                    {
                        var result = _settingsManager.DeleteGameHotkey(game.meta.ClassId, hotkey);
                        if (result.Success)
                        {
                            _logger.LogInfo($"[AddExtensionHotkey] remove dedicate " +
                                            $"hotkey {hotkey.Name} for game {game.meta.Id}");
                        }
                    }

                    continue;
                }

                var setResult = _settingsManager.SetGameHotkey(game.meta.ClassId, hotkey, overwrite);
                if (!setResult.Success)
                {
                    _logger.LogError(
                        $"[AddExtensionHotkey] Failed to set " +
                        $"hotkey {hotkey.Name} for game {game.meta.Id} - {setResult.Error}");
                }
            }
        }

        /// <summary>
        /// Updates manifest-specified extension hotkey settings for existing matching hotkey.
        /// </summary>
        /// <param name="existingHotkey"></param>
        /// <param name="newHotkey"></param>
        /// <returns></returns>
        private static bool UpdateExistingHotkeyProperties(Hotkey existingHotkey, Hotkey newHotkey)
        {
            // Copies the manifest-owned properties onto the stored hotkey but leaves its key
            // binding alone, so a user's rebinding survives. Returns true when any of those
            // properties differed.
            var existingPropsMatched = true;

            if (newHotkey.IsPassThrough != existingHotkey.IsPassThrough ||
                newHotkey.IsHold != existingHotkey.IsHold ||
                newHotkey.Title != existingHotkey.Title ||
                newHotkey.CustomModifier != existingHotkey.CustomModifier ||
                newHotkey.ActionType != existingHotkey.ActionType ||
                !IsGameIdsArraysEqual(newHotkey.GameIDs, existingHotkey.GameIDs))
            {
                existingPropsMatched = false;
            }

            existingHotkey.IsPassThrough = newHotkey.IsPassThrough;
            existingHotkey.IsHold = newHotkey.IsHold;
            existingHotkey.Title = newHotkey.Title;
            existingHotkey.CustomModifier = newHotkey.CustomModifier;
            existingHotkey.ActionType = newHotkey.ActionType;
            existingHotkey.GameIDs = newHotkey.GameIDs;

            return !existingPropsMatched;
        }

        private static bool IsGameIdsArraysEqual(int[] newGameIds, int[] existingGameIds)
        {
            // Both null, or both empty, count as equal.
            if (newGameIds == null && existingGameIds == null)
                return true;

            if ((newGameIds != null && newGameIds.Length == 0) && (existingGameIds != null && existingGameIds.Length == 0))
                return true;

            var gameIdsLength1 = newGameIds?.Length;
            var gameIdsLength2 = existingGameIds?.Length;

            // A null array compared with an empty one has lengths null and 0, so [] and null are
            // unequal.
            if (gameIdsLength1 != gameIdsLength2)
                return false;

            // Order matters: {1,2} and {2,1} are unequal.
            return newGameIds.SequenceEqual(existingGameIds);
        }

        private static int[] GetAppTargetedGameIDs(Hotkey hotkey, ODKAdapters.ExtensionData ext,
            ref int[] allTargetedGameIDs)
        {
            // Only Dedicated game targeting on the extension yields ids. Otherwise this stays
            // null, and the hotkey's own GameIDs decide.
            int[] targetedGameIDs = null;

            if (ext.Data is ODKAdapters.IGameLaunchDataProvider data &&
                data.GameTargeting != null &&
                data.GameTargeting.Type == GameTargetingData.eGameTargetingType.Dedicated)
            {
                targetedGameIDs = data.GameTargeting.GameIDs;
            }

            // If the hotkey names no games, the extension's targeting is used as is. A null result
            // sends the hotkey to the global list.
            if (hotkey.GameIDs == null || hotkey.GameIDs.Length == 0)
                return targetedGameIDs;

            if (targetedGameIDs == null)
            {
                targetedGameIDs = hotkey.GameIDs;
            }
            else
            {
                // allTargetedGameIDs is set only when both sources exist. It keeps the extension's
                // full list, so games dropped by the intersection can lose old copies. Example:
                // {1,2,3} with the hotkey's {2,9} gives {2}, and all stays {1,2,3}. An empty
                // intersection still counts as targeted.
                allTargetedGameIDs = targetedGameIDs.Clone() as int[];
                targetedGameIDs = targetedGameIDs.Intersect(hotkey.GameIDs).ToArray();
            }

            return targetedGameIDs;
        }

        private List<Tuple<int, Hotkey>> FindConflictingGameHotkeys(Hotkey newHotkey, List<GameSettings> gamesSettings)
        {
            var conflicting = new List<Tuple<int, Hotkey>>();

            foreach (var gameSettings in gamesSettings)
            {
                if (gameSettings.Hotkeys != null)
                {
                    // At most one conflict is recorded per game, the first hotkey from another
                    // origin with the same binding.
                    var conflictingGameHotkey = gameSettings.Hotkeys.FirstOrDefault(hotkey =>
                        hotkey.BindingEqual(newHotkey) && !hotkey.OriginEqual(newHotkey));

                    if (conflictingGameHotkey != null)
                    {
                        conflicting.Add(new Tuple<int, Hotkey>(gameSettings.meta.ClassId, conflictingGameHotkey));
                    }
                }
            }

            return conflicting;
        }

        private bool DeleteGlobalHotkeyInstances(
            Hotkey globalHotkey,
            List<Hotkey> globalHotkeys,
            List<GameSettings> gamesSettings
        )
        {
            var success = false;

            // This edits the caller's in-memory list; SetGlobalHotkey writes it afterwards.
            var existing = globalHotkeys.FirstOrDefault(key => key.OriginEqual(globalHotkey));
            if (existing != null)
            {
                success |= globalHotkeys.Remove(existing);

                // A changed binding raises HotkeyChanged, except when both the old and new copies
                // are unassigned.
                if (!existing.BindingEqual(globalHotkey) && (!existing.IsUnassigned || !globalHotkey.IsUnassigned))
                    HotkeyChanged?.Invoke(null, globalHotkey);
            }

            foreach (var gameSettings in gamesSettings)
            {
                var existingGameHotkey = gameSettings?.Hotkeys?.FirstOrDefault(key => key.OriginEqual(globalHotkey));
                if (existingGameHotkey != null)
                {
                    // Game copies are deleted through the settings manager rather than the local
                    // list.
                    var result = _settingsManager.DeleteGameHotkey(gameSettings.meta.ClassId, existingGameHotkey);
                    success |= result.Success;

                    if (!existingGameHotkey.BindingEqual(globalHotkey))
                        HotkeyChanged?.Invoke(gameSettings.meta.ClassId, globalHotkey);
                }
            }

            // True if any copy was removed; SetGlobalHotkey does not use the value.
            return success;
        }

        private bool AddExtensionHotkey(Hotkey hotkey, bool overwrite = false)
        {
            try
            {
                if (!hotkey.Validate())
                {
                    return false;
                }

                var ext = LoginSession.Instance.ExtensionDataManager.GetExtension(hotkey.ExtensionUID);
                if (ext == null)
                {
                    return false;
                }

                // Looks in the running game (or any game when none runs), then globally. Changed
                // manifest properties force overwrite, so the update is pushed through the
                // placement below.
                var existingHotkey = FindHotkey(hotkey.Name, hotkey.ExtensionUID);
                if (existingHotkey != null && UpdateExistingHotkeyProperties(existingHotkey, hotkey))
                {
                    overwrite = true;
                }

                var globalHotkeys = _settingsManager?.GetGlobalHotkeys();
                // An origin already in the global list needs nothing more, unless overwrite was
                // requested or forced above.
                if (globalHotkeys?.FirstOrDefault(key => hotkey.OriginEqual(key)) != null && !overwrite)
                {
                    return true;
                }

                var conflictingGlobalHotkey = globalHotkeys?.FirstOrDefault(key => hotkey.BindingEqual(key) && !hotkey.OriginEqual(key));
                // A binding held by another global origin does not reject the hotkey. It is kept
                // as unassigned and reported.
                if (conflictingGlobalHotkey != null)
                {
                    hotkey.SetUnassigned();
                    ReportHotkeyAutomaticallyUnassigned(
                        hotkey,
                        conflictingGlobalHotkey);
                }

                int[] allTargetedGameIDs = null;
                var targetedGameIDs = GetAppTargetedGameIDs(hotkey, ext, ref allTargetedGameIDs);
                // When only one source supplied ids, the full set equals the effective set, so no
                // game loses a copy.
                if (allTargetedGameIDs == null)
                {
                    allTargetedGameIDs = targetedGameIDs;
                }

                // Targeted hotkeys go only to games and are not added globally.
                if (targetedGameIDs != null)
                {
                    AddHotkeyToTargetGames(hotkey, targetedGameIDs, allTargetedGameIDs, overwrite);
                    return true;
                }

                AddHotkeyGlobally(hotkey, overwrite);
                return true;
            }
            catch (System.Exception ex)
            {
                _logger.LogErrorEx($"Add hotkey '{hotkey.PrettyName}' error", ex);
                return false;
            }
        }

        /// <summary>
        /// gameId is null for global placements, so the analytics game_id value is then null.
        /// </summary>
        private void ReportHotkeyAutomaticallyUnassigned(Hotkey newHotkey, Hotkey duplicateHotkey, int? gameId = null)
        {
            _logger.LogInfo($"Automatically set hotkey {newHotkey.Name} of {newHotkey.ExtensionUID} " +
                            $"to unassigned. Binding taken by {duplicateHotkey.Name} of {duplicateHotkey.ExtensionUID}.");

            // Records one unassigned hotkey per call. It tags both the requesting extension and
            // the one that holds the binding, each with its channel.
            LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(
                eIxneviaAnalytics.UnassignedHotkeysCount,
                1,
                new Dictionary<string, string>()
                {
                    { "game_id", gameId?.ToString() },
                    { "req_app_id", newHotkey.ExtensionUID },
                    { "req_app_channel", LoginSession.Instance.NewSettingManager.GetExtensionChannel(newHotkey.ExtensionUID) },
                    { "hk_taken_app_id", duplicateHotkey.ExtensionUID },
                    { "hk_taken_app_channel", LoginSession.Instance.NewSettingManager.GetExtensionChannel(duplicateHotkey.ExtensionUID) },
                    { "hk_request", newHotkey.Name },
                });
        }

        /// <summary>
        /// Only the Error text is set; the game id is left at its default.
        /// </summary>
        private static GamesSettingsSetResult DetermineConflictError(List<Tuple<int, Hotkey>> conflictingGameHotkeys)
        {
            var result = new GamesSettingsSetResult(default, false);

            // try to match game in hotkey error string
            if (conflictingGameHotkeys.Count == 1)
            {
                // With one conflict, the first GameInfo for that class id gives the name,
                // preferring DisplayName over GameTitle. If no info is found, the name in the
                // message is empty.
                var name = LoginSession.Instance.GamesManager.GetGameInfosClassID(
                    conflictingGameHotkeys.First().Item1)?.First();

                GameInfo gameInfo = name;
                var gameName = gameInfo?.DisplayName ?? gameInfo?.GameTitle;
                result.Error = $"Hotkey taken in {gameName}";
            }
            else
            {
                // With several conflicts, only the number of games is given.
                result.Error = $"Hotkey taken in {conflictingGameHotkeys.Count} other games";
            }

            return result;
        }

        private Hotkey GlobalHotkeyConflictingWithGameHotkey(Hotkey gameHotkey, GameSettings settings)
        {
            // Finds a global hotkey from another origin that uses the same binding.
            var globalHotkey = GetGlobalHotkeys()?.FirstOrDefault(key =>
                key.BindingEqual(gameHotkey) && !key.OriginEqual(gameHotkey));

            // Checks whether this game has its own copy of that global hotkey's origin.
            var sameGameHotkey = settings.Hotkeys.FirstOrDefault(key => key.OriginEqual(globalHotkey));

            // The global binding is in force in this game unless the game overrides it with a
            // different binding. Only an override removes the conflict.
            if (sameGameHotkey == null || sameGameHotkey.BindingEqual(globalHotkey))
                return globalHotkey;

            return null;
        }

        private bool IsHotkeyChanged(Hotkey newHotkey, int? gameId = null)
        {
            // Stored copies are read before the caller edits anything, so the comparison is
            // against the old state.
            var settings = _settingsManager.GetAllSettings();

            Hotkey gameHotkey = null;
            if (gameId != null)
            {
                // A stored copy with the same origin counts as changed if its binding differs or
                // its unassigned state differs. This game lookup uses the game id as a key into
                // Games.
                gameHotkey = settings.Games[gameId.Value]?.Hotkeys?.FirstOrDefault(key =>
                    key.OriginEqual(newHotkey) && (!key.BindingEqual(newHotkey) || key.IsUnassigned != newHotkey.IsUnassigned));
            }

            var globalHotkeys = GetGlobalHotkeys();
            var globalHotkey = globalHotkeys?.FirstOrDefault(key =>
                key.OriginEqual(newHotkey) && (!key.BindingEqual(newHotkey) || key.IsUnassigned != newHotkey.IsUnassigned));

            // A change in either the game or the global copy is enough.
            return gameHotkey != null || globalHotkey != null;
        }

        /// <summary>
        /// verifies that the stroage is initliazed
        /// </summary>
        private void InitStorage()
        {
            if (GetGlobalHotkeys() == null)
            {
                var globalHotkeys = new List<Hotkey>();
                SetGlobalHotkeys(globalHotkeys);
            }
        }

        /// <summary>
        /// GetGlobalHotkeys returns null whenever this check fails.
        /// </summary>
        private bool CheckInitialized() => _storage.InitializationCheck();

        #region Data members

        private static readonly ILogger _logger = LogHelper.GetLogger(false);
        /// <summary>
        /// The single LevelDB key that holds the whole global list as JSON.
        /// </summary>
        private const string kGlobalHotkeysKey = "hotkeys";

        private LevelDBStorage _storage;
        private GamesSettingsManager _settingsManager;

        #endregion Data members
    }
}
