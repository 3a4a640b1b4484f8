/*
 * Adjusts per-game overlay settings held by a GamesSettingsManager when app extensions are loaded,
 * installed or updated, and answers whether an extension targets or auto-launches for a game. The
 * constructor prepares a LevelDB-backed list of generic extensions already handled, fills a fixed
 * ignore set and subscribes to the login session. The extension manager's install and update
 * events are hooked only when that session initializes, along with its load events if it is still
 * loading. Each handler first filters the extension through one set of ignore rules, then branches
 * on whether its targeting is dedicated to listed game class ids or generic to all games. A small
 * static class exposes the targeting check as an extension method on extension data.
 */
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.ODKv2;
using AppSettings = IxneVia.BL.Interfaces.ODKv2.AppSettings;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Leveldb;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.ODKv2.Managers.DataManager;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using Ixnevia.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxneVia.Client.BL.Managers
{
    public class GamesSettingsManagerExtensions
    {
        private readonly static ILogger _logger = LogHelper.GetLogger(false);

        /// <summary>
        /// Every overlay change and game-entry creation in this class goes through this manager; it
        /// is set once in the constructor.
        /// </summary>
        private GamesSettingsManager _gamesSettingsManager;
        /// <summary>
        /// Holds one JSON string array under kGlobalExtensionsKey and nothing else from this class.
        /// </summary>
        private LevelDBStorage _storage;

        /// <summary>
        /// Storage key for the UIDs of generic extensions that HandleGlobalAppInstalled has already
        /// processed, so that each one prompts the user at most once.
        /// </summary>
        private readonly string kGlobalExtensionsKey = "global_extensions";
        /// <summary>
        /// UIDs that IgnoreExtensionHandling always skips; lookups use the set's default
        /// case-sensitive string comparison.
        /// </summary>
        private HashSet<string> _extensionsToIgnore = new HashSet<string>();

        public GamesSettingsManagerExtensions(GamesSettingsManager gamesSettingsManager, LevelDBStorage storage)
        {
            _gamesSettingsManager = gamesSettingsManager;
            _storage = storage;
            // Must run before anything reads the handled list: it writes an empty JSON list when
            // none can be read, so later reads find a value.
            InitStorage();

            FillExtensionsToIgnoreSet();
            // The extension manager is reached through the login session, so its events are hooked
            // later in OnLoginSessionInitialized rather than here.
            LoginSession.Instance.LoginSessionInitialized += OnLoginSessionInitialized;
        }

        /// <summary>
        /// Detaches the installed, updated and loaded handlers if an extension manager exists; any
        /// exception during this is swallowed.
        /// </summary>
        ~GamesSettingsManagerExtensions()
        {
            try
            {
                if (LoginSession.Instance.ExtensionDataManager == null) return;

                LoginSession.Instance.ExtensionDataManager.ExtensionInstalled -= ExtensionDataManager_ExtensionInstalled;
                LoginSession.Instance.ExtensionDataManager.ExtensionUpdated -= ExtensionDataManager_ExtensionUpdated;
                LoginSession.Instance.ExtensionDataManager.ExtensionLoaded -= ExtensionDataManager_ExtensionLoaded;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Set or remove the extension id int the list of auto-launch-disabled extensions
        /// </summary>
        public bool SetAppAutoLaunch(GameSettings settings, string extensionId, bool enabled)
        {
            // Only an extension that would auto-launch for this game can be toggled; for any
            // other, settings are left untouched and false is returned.
            if (!IsAppConfiguredToAutoLaunchForGame(extensionId, settings.meta.ClassId)) return false;

            // The array is copied into a list so an entry can be removed or added; a null array
            // counts as empty.
            var list = new List<string>();
            if (settings.AutoLaunchDisabledExtensions != null) list.AddRange(settings.AutoLaunchDisabledExtensions);

            // The match ignores case, so "ABC" and "abc" are the same entry.
            var foundAtIndex = list.FindIndex(item => item.Equals(extensionId, StringComparison.OrdinalIgnoreCase));
            bool changed = false;
            // Enabling removes the id from the disabled list and disabling adds it. For example,
            // with list ["a"], passing "A" with enabled true removes index 0 and returns true;
            // repeating the call finds -1 and returns false.
            if (enabled)
            {
                if (foundAtIndex != -1)
                {
                    list.RemoveAt(foundAtIndex);
                    changed = true;
                }
            }
            else
            {
                if (foundAtIndex == -1)
                {
                    list.Add(extensionId);
                    changed = true;
                }
            }

            // The array is reassigned even when nothing changed; the return value reports only
            // whether membership changed.
            settings.AutoLaunchDisabledExtensions = list.ToArray();
            return changed;
        }

        /// <summary>
        /// Returns true at the first non-ignored extension that targets the game's class id, and
        /// false while the session or extension repository is not available.
        /// </summary>
        public bool DoesGameHaveTargetedExtension(GameSettings gameSettings)
        {
            if 
            (
                LoginSession.Instance == null || 
                LoginSession.Instance.ExtensionDataManager == null || 
                LoginSession.Instance.ExtensionDataManager.GetExtensions() == null
            )
            {
                _logger.LogWarning("extensions repo is still not ready");
                return false;
            }

            foreach (var extensionData in LoginSession.Instance.ExtensionDataManager.GetExtensions())
            {
                if(!IgnoreExtensionHandling(extensionData))
                {
                    if(DoesExtensionTargetGame(extensionData,gameSettings.meta.ClassId))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True if any launch event is AppLaunchTrigger, whatever the game, or is
        /// LaunchOnGameLaunch with this class id in its GameIDs. For example, with events [null,
        /// LaunchOnGameLaunch{GameIDs=[10,20]}], class id 20 skips the null and matches, while 30
        /// gives false. An extension with no game targeting returns false even when it has launch
        /// events.
        /// </summary>
        public static bool IsAppConfiguredToAutoLaunchForGame(string extensionId, int gameClassId)
        {
            ExtensionData data = LoginSession.Instance.ExtensionDataManager.GetExtension(extensionId);
            if (data == null) return false;

            if (!(data.Data is IGameLaunchDataProvider adapter) || adapter.GameTargeting == null) return false;

            var launchEvents = adapter.LaunchEvents;
            if (launchEvents == null || launchEvents.Length == 0) return false;

            for (int i = 0; i < launchEvents.Length; i++)
            {
                var item = launchEvents[i];
                if (item == null) continue;
                if (item.Event == AppSettings.eLaunchEventType.AppLaunchTrigger)
                {
                    return true;
                }
                else if (item.Event == AppSettings.eLaunchEventType.LaunchOnGameLaunch)
                {
                    // The cast relies on EventData being LaunchGameEventSettings for this event
                    // type; any other object there makes the cast throw.
                    var gameLaunchData = (AppSettings.LaunchGameEventSettings)item.EventData;
                    if (gameLaunchData.GameIDs != null && gameLaunchData.GameIDs.Contains(gameClassId)) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// GenericApp targets every game and DedicatedApp only its listed ids; missing targeting, a
        /// null id list or any other targeting type gives false.
        /// </summary>
        public static bool DoesExtensionTargetGame(IExtensionData extension, int gameClassId)
        {
            if (!(extension.Data is IGameLaunchDataProvider adapter) || adapter.GameTargeting == null) return false;

            var type = adapter.GameTargeting.Type;
            switch (type)
            {
                case GameTargetingData.eGameTargetingType.GenericApp:
                    return true;
                case GameTargetingData.eGameTargetingType.DedicatedApp:
                    if (adapter.GameTargeting.GameIDs == null) return false;
                    if (adapter.GameTargeting.GameIDs.Contains(gameClassId)) return true;
                    break;
            }
            return false;
        }

        /// <summary>
        /// Uses notify false for every extension; each one still passes through the ignore filter
        /// inside EnableOverlayForExtension.
        /// </summary>
        public void EnableOverlayForExistingExtensions()
        {
            foreach (var extensionData in LoginSession.Instance.ExtensionDataManager.GetExtensions())
            {
                EnableOverlayForExtension(extensionData, false);
            }
        }

        /// <summary>
        /// After the null and ignore checks, dedicated extensions enable the overlay on their
        /// listed games and generic ones on every game whose overlay is currently disabled. The
        /// notify flag is passed on to SetOverlayEnabled.
        /// </summary>
        public void EnableOverlayForExtension(ExtensionData extension, bool notify)
        {
            if(extension == null)
            {
                _logger.LogWarning("empty extension passed");
                return;
            }

            if (IgnoreExtensionHandling(extension))
            {
                _logger.LogWarning("ignoring request for {0}", extension.UID);
                return;
            }

            if (!(extension.Data is IGameLaunchDataProvider target) || target.GameTargeting == null) return;

            var type = target.GameTargeting.Type;
            switch (type)
            {
                case GameTargetingData.eGameTargetingType.DedicatedApp:
                    EnableOverlayForMultiDedicatedApp(extension.UID,target.GameTargeting,notify); // Dedicated app sometimes have more than 1 game target
                    break;
                case GameTargetingData.eGameTargetingType.GenericApp:
                    EnableOverlayForGlobalApp(extension.UID, target.GameTargeting, notify);
                    break;
            }

        }
        #region Internals

        private void FillExtensionsToIgnoreSet()
        {
            // Clearing first makes the set hold exactly these entries on every call.
            _extensionsToIgnore.Clear();
            _extensionsToIgnore.Add("nafihghfcpikebhfhdhljejkcifgbdahdhngepfb");
            _extensionsToIgnore.Add("cmhjmacifnhhboffmobjofpejedkbnfolcgijhpc");
            _extensionsToIgnore.Add("pmecpbelmicelkhhcdlonffhgoclgcdbfgmdfhag");
            _extensionsToIgnore.Add("aikamiijfggkimenlkhgnkpmofhimhnakmippaco");
            _extensionsToIgnore.Add("flkgdpkkjcoapbgmgpidhepajgkhckpgpibmlclb");
        }

        /// <summary>
        /// Install and update are always hooked. Per-extension load events are hooked only while
        /// the manager is still loading, and ExtensionDataManager_Loaded removes that handler
        /// afterwards, so load handling covers the initial load only.
        /// </summary>
        private void OnLoginSessionInitialized(object sender, EventArgs e)
        {
            LoginSession.Instance.ExtensionDataManager.ExtensionInstalled += ExtensionDataManager_ExtensionInstalled;
            LoginSession.Instance.ExtensionDataManager.ExtensionUpdated += ExtensionDataManager_ExtensionUpdated;

            if (!LoginSession.Instance.ExtensionDataManager.IsLoaded)
            {
                LoginSession.Instance.ExtensionDataManager.ExtensionLoaded += ExtensionDataManager_ExtensionLoaded;
                LoginSession.Instance.ExtensionDataManager.Loaded += ExtensionDataManager_Loaded;
            }
        }

        private void ExtensionDataManager_Loaded(object sender, EventArgs e)
        {
            LoginSession.Instance.ExtensionDataManager.ExtensionLoaded -= ExtensionDataManager_ExtensionLoaded;
        }

        private void ExtensionDataManager_ExtensionUpdated(object sender, ExtensionUpdatedEventArgs e)
        {
            // Exceptions are logged here instead of propagating, because an exception thrown from
            // a multicast event handler would stop the remaining subscribers and reach the code
            // raising the event.
            try
            {
                ExtensionUpdateHandler(e.NewExtensionData, e.OldExtensionData);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("couldn't finish ExtensionUpdated handling", ex);
            }
        }

        private void ExtensionDataManager_ExtensionLoaded(object sender, ExtensionLoadedEventArgs e)
        {
            try
            {
                ExtensionLoadedHandler(e.ExtensionData);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("couldn't finish ExtensionLoad " + e.ExtensionData.UID + " handling",ex);
            }
        }

        /// <summary>
        /// For dedicated extensions present at load time, creates an entry for each targeted game
        /// through UndetectedGame with false, unlike the install path, which passes true. No prompt
        /// is raised here.
        /// </summary>
        private void ExtensionLoadedHandler(ExtensionData data)
        {
            if (IgnoreExtensionHandling(data)) return;

            if (!(data.Data is IGameLaunchDataProvider adapter) || adapter.GameTargeting == null) return;
            if (adapter.GameTargeting.Type != GameTargetingData.eGameTargetingType.DedicatedApp) return;

            foreach (var gameId in adapter.GameTargeting.GameIDs)
            {
                _gamesSettingsManager.UndetectedGame(gameId, false);
            }
        }

        private void ExtensionDataManager_ExtensionInstalled(object sender, ExtensionInstalledEventArgs e)
        {
            try
            {
                // Installs flagged as updates are skipped, so only first-time installs reach
                // ExtensionInstalledHandler.
                if (e.IsUpdate) return;
                ExtensionInstalledHandler(e.ExtensionData);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("couldn't finish ExtensionInstalled handling", ex);
            }
        }

        private void ExtensionInstalledHandler(ExtensionData data)
        {
            if (IgnoreExtensionHandling(data)) return;

            if (!(data.Data is IGameLaunchDataProvider adapter) || adapter.GameTargeting == null) return;

            GameTargetingData.eGameTargetingType type = adapter.GameTargeting.Type;
            switch (type)
            {
                case GameTargetingData.eGameTargetingType.DedicatedApp:
                    // Exactly one id takes the single-game path, which first checks that the game
                    // is known. Any other count takes the multi-game path; with zero ids its loop
                    // does nothing and no prompt is raised.
                    if(adapter.GameTargeting.GameIDs.Length == 1) // when installing dedicated app for just one game
                    {
                        HandleSingleGameDedicatedAppInstalled(data, adapter.GameTargeting);
                    }else
                    {
                        HandleMultiGameDedicatedAppInstalled(data, adapter.GameTargeting);
                    }
                    break;
                case GameTargetingData.eGameTargetingType.GenericApp:
                    HandleGlobalAppInstalled(data, adapter.GameTargeting);
                    break;
            }
        }

        /// <summary>
        /// Acts only on dedicated extensions whose game-id list changed. It then re-enables the
        /// overlay on the new list's games, but only where the user did not disable it themselves.
        /// </summary>
        private void ExtensionUpdateHandler(ExtensionData newExtData, ExtensionData oldExtData)
        {
            if (IgnoreExtensionHandling(newExtData)) return;

            var newAdapter = newExtData.Data as IGameLaunchDataProvider;
            var oldAdapter = oldExtData.Data as IGameLaunchDataProvider;

            if (newAdapter == null || newAdapter.GameTargeting == null) return;
            if (newAdapter.GameTargeting.Type != GameTargetingData.eGameTargetingType.DedicatedApp) return;

            // The old adapter's targeting is read here even if the old data was not an
            // IGameLaunchDataProvider.
            if (!GameTargetingChanged(newAdapter.GameTargeting, oldAdapter.GameTargeting)) return;

            _logger.LogInfo($"extensions {newExtData.UID} Game targeting updated - applying overlaysettings per targeted game");
            ApplyGameOverlayIfShould(newAdapter.GameTargeting.GameIDs);
        }

        /// <summary>
        /// A null old targeting counts as changed. The comparison is order-sensitive, so [1,2]
        /// against [2,1] counts as changed. Any exception, such as a null id list, makes it report
        /// unchanged.
        /// </summary>
        private bool GameTargetingChanged(GameTargetingData newGameTargeting, GameTargetingData oldGameTargeting)
        {
            try
            {
                if (oldGameTargeting == null) return true;
                return (oldGameTargeting.GameIDs.SequenceEqual(newGameTargeting.GameIDs) == false);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Games with no settings entry are skipped. Overlays the user turned off are left alone,
        /// so manual choices survive a targeting update.
        /// </summary>
        private void ApplyGameOverlayIfShould(int[] games)
        {
            foreach (var gameClassId in games)
            {
                var setting = _gamesSettingsManager.GetGame(gameClassId);
                if (setting == null) continue;

                if (setting.OverlayDisabled && !setting.OverlayDisabledModifiedByUser)
                {
                    _gamesSettingsManager.SetOverlayEnabled(gameClassId, true, false, false);
                }
            }
        }

        /// <summary>
        /// Requires the class id to resolve to a known GameInfo; otherwise it logs a warning and
        /// stops. A missing settings entry is created through UndetectedGame with true. The
        /// dedicated-extension prompt fires only if that game's overlay is disabled.
        /// </summary>
        private void HandleSingleGameDedicatedAppInstalled(ExtensionData extensionData, GameTargetingData targetingData)
        {
            if (targetingData.GameIDs.Length < 1) return;
            int gameClassId = targetingData.GameIDs.ElementAt(0);
            GameInfo gameInfo = LoginSession.Instance.GamesManager.GetFirstGameInfoByClassId(gameClassId);
            if (gameInfo == null) // just in case the game doesnt appear in game list, because its too much code and effort to go over all lists in the metadata
            {
                _logger.LogWarning($"extension {extensionData.UID} has an unkown game it targets: {gameClassId}");
                return;
            }

            GameSettings settings = _gamesSettingsManager.GetGame(gameClassId);
            if (settings == null)    settings = _gamesSettingsManager.UndetectedGame(gameClassId, true);

            if(settings.OverlayDisabled)
            {
                _gamesSettingsManager.TriggerOverlayEnabledRequiredByDedicatedExtension(extensionData, gameInfo);
            }
        }

        /// <summary>
        /// Each targeted game gets its entry created through UndetectedGame with true before any
        /// decision is made, so the loop does not stop at the first disabled overlay. A single
        /// prompt then covers the whole targeting data.
        /// </summary>
        private void HandleMultiGameDedicatedAppInstalled(ExtensionData extensionData, GameTargetingData targetingData)
        {
            bool shouldTrigger = false;
            foreach (var gameClassId in targetingData.GameIDs)
            {
                var settings = _gamesSettingsManager.UndetectedGame(gameClassId, true);
                if(settings != null && settings.OverlayDisabled)
                {
                    shouldTrigger = true; // only need to meet the trigger once.
                }
            }

            if (!shouldTrigger) return;

            _logger.LogInfo($"the extension {extensionData.UID} requires user permissions to update game settings");
            _gamesSettingsManager.TriggerOverlayEnabledRequiredByExtension(extensionData, targetingData);
        }

        private void HandleGlobalAppInstalled(ExtensionData extensionData, GameTargetingData gameTargetingData)
        {
            // Because the handled list is stored, the once-per-UID rule also holds across runs.
            if (GetGlobalAppsHandled()?.Contains(extensionData.UID) == true) return;

            // The UID is recorded before checking for disabled overlays, so an extension installed
            // when no game has its overlay disabled is never prompted for later.
            SetGlobalAppHandled(extensionData.UID);

            var overlayDisabledSettings = GetOverlayDisabledGameSettings();

            if (overlayDisabledSettings == null || overlayDisabledSettings.Count <= 0) return;

            _logger.LogInfo($"the extension {extensionData.UID} requires user permissions to update game settings");
            _gamesSettingsManager.TriggerOverlayEnabledRequiredByExtension(extensionData, gameTargetingData);
        }

        /// <summary>
        /// An extension is ignored when it is null, listed in the ignore set, of a type other than
        /// General or SkipAdSponsored, or not installed.
        /// </summary>
        private bool IgnoreExtensionHandling(ExtensionData extensionData)
        {
            if (extensionData == null)
            {
                return true;
            }

            if(_extensionsToIgnore.Contains(extensionData.UID))
            {
                return true;
            }

            if (extensionData.Type != ExtensionType.General && extensionData.Type != ExtensionType.SkipAdSponsored) return true;
            if (!extensionData.IsInstalled) return true;

            return false;
        }

        private void EnableOverlayForMultiDedicatedApp(string extensionId, GameTargetingData targets, bool notify)
        {
            foreach (var gameClassId in targets.GameIDs)
            {
                // Entries are requested with false here, and null results are skipped rather than
                // created.
                var settings = _gamesSettingsManager.UndetectedGame(gameClassId, false);
                if (settings == null) continue;

                if (settings.OverlayDisabled)
                {
                    _logger.LogInfo($"{extensionId} - enabling overlay for {gameClassId}");
                    _gamesSettingsManager.SetOverlayEnabled(gameClassId, true, notify, true);
                }
            }
        }

        private void EnableOverlayForGlobalApp(string extensionId, GameTargetingData gameTargetingData, bool notify)
        {
            var overlayDisabledSettings = GetOverlayDisabledGameSettings();

            if (overlayDisabledSettings == null || overlayDisabledSettings.Count <= 0) return;

            foreach (var setting in overlayDisabledSettings)
            {
                _logger.LogInfo($"{extensionId} - enabling overlay for {setting.meta.ClassId}");
                _gamesSettingsManager.SetOverlayEnabled(setting.meta.ClassId, true, notify, true);
            }
        }

        /// <summary>
        /// Returns null when the manager has no games; otherwise it returns a list that may be
        /// empty. Callers therefore test for both null and zero.
        /// </summary>
        private IList<GameSettings> GetOverlayDisabledGameSettings()
        {
            var settings = _gamesSettingsManager.GetAllGames();

            if (settings == null || settings.Count <= 0) return null;

            return settings.Where((setting) => { return setting.OverlayDisabled == true; }).ToList();
        }

        #region OwStorage
        /// <summary>
        /// Read-modify-write with no duplicate check; HandleGlobalAppInstalled checks membership
        /// before calling. A new list is started when none can be read.
        /// </summary>
        private NewSettings.GamesSettingsSetResult SetGlobalAppHandled(string extensionId)
        {
            var list = GetGlobalAppsHandled() ?? new List<string>();
            list.Add(extensionId);
            return SetGlobalAppsHandled(list);
        }

        private NewSettings.GamesSettingsSetResult SetGlobalAppsHandled(List<string> extensionIds)
        {
            string resultJson = JsonUtils.TrySerializing(extensionIds);
            // When serialization yields nothing, storage is left unchanged and an unsuccessful
            // result is returned; both results carry result code 0.
            if (string.IsNullOrEmpty(resultJson)) return new NewSettings.GamesSettingsSetResult(resultCode: 0, success: false, error: "Extensions serialization failure");

            _storage.Put(kGlobalExtensionsKey, resultJson);
            return new NewSettings.GamesSettingsSetResult(resultCode: 0, success: true, error: null);
        }

        private List<string> GetGlobalAppsHandled()
        {
            // Returns null when the storage initialization check fails; otherwise it returns
            // whatever TryDeserializing produces from the stored string.
            if (!CheckInitialized()) return null;

            var extensions = JsonUtils.TryDeserializing<List<string>>(_storage.Get(kGlobalExtensionsKey));
            return extensions;
        }

        private void InitStorage()
        {
            var existingExtensions = GetGlobalAppsHandled();
            // The empty list is written only when no list can be read, so an existing list is
            // kept.
            if (existingExtensions == null) SetGlobalAppsHandled(new List<string>());
        }
        #region SettingsInitializationCheck

        private bool CheckInitialized()
        {
            return _storage.InitializationCheck();
        }

        #endregion //SettingsInitializationCheck
        #endregion // Owstorage
        #endregion
    }

    /// <summary>DoesExtensionTargetGame as it is called on an app's data.</summary>
    public static class ExtensionDataTargetingExtensions
    {
        /// <summary>
        /// Lets callers write extension.DoesExtensionTargetGame(id); the result is the same as the
        /// static method's.
        /// </summary>
        public static bool DoesExtensionTargetGame(this IExtensionData extension, int gameClassId)
        {
            return GamesSettingsManagerExtensions.DoesExtensionTargetGame(extension, gameClassId);
        }
    }
}
