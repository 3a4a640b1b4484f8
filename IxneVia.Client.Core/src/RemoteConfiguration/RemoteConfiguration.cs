/*
 * Loads and caches settings from the files of one remote configuration extension, identified by
 * its fixed app id. Most getters read their JSON file once through GetConfigurationFile and
 * ParseFile, cache the parsed object in a static field and return that cache until an update
 * clears it. The static constructor subscribes to the extension data manager's loaded and updated
 * events. When the configuration extension loads or updates and its general.json passes content
 * verification, the caches are cleared, ConfigurationsUpdated fires, the extension is relaunched
 * on the GUI thread and the general configuration is read again.
 */
using System;
using System.IO;
using System.Linq;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Features;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.Web;
using IxneVia.Client.CommonUtils.Logging;
using Ixnevia.Extensions;
using Ixnevia.Extensions.Validation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxneVia.Client.Core.RemoteConfiguration
{
    public static class RemoteConfiguration
    {
        public const string kRemoteConfigurationAppId = "ppagiehdogdjlomggmoejfamedbjggdggnjbilhe";
        private const string kBrowserRulesFileName = "browser_rules.json";
        private const string kGeneralFileName = "general.json";
        private const string kGamesRadarFileName = "gradar.json";
        private const string kGamesSectionId = "games";

        public const string kReplaysHighlightsFile = "highlights.json";
        public const string kEncoderBlackListFile = "encoder_blacklist.json";

        private static readonly ILogger _logger = LogHelper.GetLogger(false);
        static Version _lastknownRemoteConfigurationVersion = null;
        static BrowserRuls _browserRulesData = null;
        static GeneralConfig _general = null;
        static GamesRadarConfig _gamesRadar = null;
        static JObject _encoderBlackList = null;
        static DomainFilteringConfig _domainFiltering = null;
        
        /// <summary>
        /// Set to the configuration extension's version each time GetConfigurationFile finds a
        /// requested file, and reset to null when the extension is missing.
        /// </summary>
        public static Version Version { get; private set; }
        public static GeneralConfig General
        {
            get
            {
                return _general;
            }
            // Assigning a different reference, null included, runs OnGeneralConfigurationChanged;
            // assigning the same reference does nothing. The update path sets null and then reads
            // the file again, so features and validation lists are reloaded first with null lists
            // and then with the new ones.
            private set
            {
                if (_general == value)
                {
                    // no update
                    return;
                }
                _general = value;

                OnGeneralConfigurationChanged();
            }
        }

        /// <summary>
        /// Raised after the caches are cleared and before the general file is read again, so a
        /// getter called from a handler reads its file afresh.
        /// </summary>
        public static event Action ConfigurationsUpdated;

        /// <summary>
        /// Reloads remote features and hands the forced-validation and validation-whitelist lists
        /// to ValidationUtils. With no general config, both lists are passed as null.
        /// </summary>
        static void OnGeneralConfigurationChanged()
        {
            RemoteFeatureLoader.LoadFeatures();
            ValidationUtils.SetForcedValidateList(_general?.ForceExtensionValidation);
            ValidationUtils.SetValidateListWhiteList(_general?.ExtensionValidationWhitelist);
        }

        static void ExtensionDataManager_ExtensionLoaded(object sender, IxneVia.Client.BL.Managers.ExtensionLoadedEventArgs e)
        {
            // Only events for the remote configuration extension are acted on; events for other
            // extensions, and a null event argument, are ignored.
            if (e == null || e.ExtensionData.UID != kRemoteConfigurationAppId)
            {
                return;
            }

            OnRemoteConfigurationExtensionUpdated(e.ExtensionData);
        }

        static void ExtensionDataManager_ExtensionUpdated(object sender, IxneVia.Client.BL.Managers.ExtensionUpdatedEventArgs e)
        {
            if (e == null || e.UID != kRemoteConfigurationAppId)
            {
                return;
            }
            
            OnRemoteConfigurationExtensionUpdated(e.NewExtensionData);
        }
        
        /// <summary>
        /// Runs before the first use of any static member, so the handlers are subscribed only once
        /// some code has touched this class.
        /// </summary>
        static RemoteConfiguration()
        {
            LoginSession.Instance.ExtensionDataManager.ExtensionUpdated += ExtensionDataManager_ExtensionUpdated;
            LoginSession.Instance.ExtensionDataManager.ExtensionLoaded+= ExtensionDataManager_ExtensionLoaded;
        }

        private static void OnRemoteConfigurationExtensionUpdated(ExtensionData extData)
        {
            try
            {
                // The content of general.json is checked first; if verification fails, every cache
                // keeps the data it held before the update.
                if (!VerifyConfiguration(extData, kGeneralFileName))
                {
                    return;
                }
                // Clearing General goes through the setter, which reloads features with null lists
                // if a config was cached. Games radar, domain filtering and browser rules are
                // dropped so their next getters read the new files.
                General = null;
                _gamesRadar = null;
                _domainFiltering = null;
                _browserRulesData = null;

                ConfigurationsUpdated?.Invoke();

                var app = AppCenter.Instance.ExtensionManager.GetExtension(kRemoteConfigurationAppId);
                // A missing app instance stops here, after the caches are cleared. The general
                // file is then not read again and the externally connectable domains are not
                // updated until later calls.
                if (app == null)
                {
                    _logger.LogError("Remote config app not found?");
                    return;
                }

                RunOnGUI.RunGUIAsyncWithError(() =>
                {
                    AppCenter.Instance.ExtensionManager.LaunchApp(kRemoteConfigurationAppId, new LaunchAppParameters { Origin = LaunchAppParameters.OriginCaller.RemoteConfig.Update }, true);
                });

                // Browser rules were cleared above, so the next read picks up the updated file.
                _encoderBlackList = null;

                // Force loading new configuration
                var gen = RemoteConfiguration.GetGeneralConfig();
                // Registers the externally connectable domains from the general configuration that
                // was just read.
                UpdateIxneviaGlobalExternallyConnectable();
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("remote config update error", e);
            }
        }

        /// <summary>
        /// Returns the cached general configuration, reading and verifying general.json first if
        /// nothing is cached. Returns null when the file is missing, fails verification or fails to
        /// parse.
        /// </summary>
        public static GeneralConfig GetGeneralConfig()
        {
            try
            {
                var hasCfg = ReadGeneralConfiguration();
                if (!hasCfg)
                {
                    //we failed to read general configuration
                    return null;
                }
                return General;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Check for general configuration error", e);
            }
            return null;
        }

        /// <summary>
        /// Follows the same pattern as GetGeneralConfig, for gradar.json, but without content
        /// verification.
        /// </summary>
        public static GamesRadarConfig GamesRadarConfig()
        {
            try
            {
                var hasCfg = ReadGamesRadarConfiguration();
                if (!hasCfg)
                {
                    //we failed to read games radar configuration
                    return null;
                }
                return _gamesRadar;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Check for games radar configuration error", e);
            }
            return null;
        }

        /// <summary>
        /// Returns the rules for gameId, or null when the file cannot be read, has no games section
        /// or has no entry for that id. For example, a file with games {"123": ...} gives rules for
        /// 123 and null for 456.
        /// </summary>
        public static GameBrowserRules HasGameBrowserRule(int gameId)
        {
            try
            {
                var hasCfg = ReadBrowserRulesConfiguration();
                if (!hasCfg)
                {
                    //we failed to read browser rules
                    return null;
                }

                if (_browserRulesData == null || _browserRulesData.games == null)
                {
                    return null;
                }

                if (!_browserRulesData.games.ContainsKey(gameId))
                {
                    return null;
                }

                return _browserRulesData.games[gameId];

            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Check for game browser rule error", e);
            }

            return null;

        }
        
        public static DomainFilteringConfig GetDomainFiltering()
        {
            try
            {
                // A null general configuration leaves the cache null, so the next call tries
                // again; an exception caches an empty DomainFilteringConfig instead.
                if (_domainFiltering != null)
                {
                    return _domainFiltering;
                }
                
                _domainFiltering = GetGeneralConfig()?.DomainFilteringConfig;
            }
            catch (Exception e)
            {
                _logger.LogWarningEx("fail loading domain config", e);
                _domainFiltering = new DomainFilteringConfig();
            }
            return _domainFiltering;
        }

        public static JObject EncoderBlackList()
        {
            try
            {
                if (_encoderBlackList != null)
                {
                    return _encoderBlackList;
                }
                string path = GetConfigurationFile(kEncoderBlackListFile);

                // With no configuration extension or no such file, the blacklist is an empty
                // object that stays cached. A parse failure returns null from ParseFile, which
                // leaves the cache null so the next call reads again.
                if (string.IsNullOrEmpty(path))
                {
                    _encoderBlackList = new JObject();
                    return _encoderBlackList;
                }

                _encoderBlackList = ParseFile<JObject>(path);
            }
            catch (Exception e)
            {
                _logger.LogWarningEx("fail loading encoder blacklist", e);
                _encoderBlackList = new JObject();
            }
            return _encoderBlackList;
        }

        /// <summary>
        /// Get config file path from latest remote configuration app version.
        /// </summary>
        public static string GetConfigurationFile(string fileName, bool verify = false)
        {
            try
            {
                var ext = LoginSession.Instance.ExtensionDataManager.GetExtension(kRemoteConfigurationAppId);
                if (ext == null)
                {
                    Version = null;
                    return string.Empty;
                }

                // Within this class, only the general file read asks for verification; other files
                // are returned unverified.
                if (verify)
                {
                    if (!VerifyConfiguration(ext, fileName))
                    {
                        return string.Empty;
                    }
                }

                
                _lastknownRemoteConfigurationVersion = ext.BasicMetadata.Version.Clone() as Version;
                // Resolves the file inside the installed extension through the data manager. An
                // empty path means the file is absent, and Version is then left unchanged.
                string browserRulesFilePath = LoginSession.Instance.ExtensionDataManager.GetExtensionResourcePath(kRemoteConfigurationAppId, fileName);
                if (string.IsNullOrEmpty(browserRulesFilePath))
                {
                    _logger.LogInfo(string.Format("RemoteConfiguration file [{0}] not found", fileName));
                    // no file
                    return string.Empty;
                }

                Version = ext.BasicMetadata?.Version;

                return browserRulesFilePath;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("RemoteConfiguration Read error", e);
                // Every failure is reported as an empty string, which the callers here treat as no
                // file.
                return string.Empty;
            }
        }

        /// <summary>
        /// Read configuration file from last version of remote configuration app
        /// </summary>
        private static bool ReadBrowserRulesConfiguration()
        {
            try
            {
                // Browser rules stay cached until an update clears them. A parse failure leaves
                // the field null, so each call retries the read.
                if (_browserRulesData != null)
                {
                    // already read file.
                    return true;
                }
                string browserRulesFilePath = GetConfigurationFile(kBrowserRulesFileName);

                if (string.IsNullOrEmpty(browserRulesFilePath))
                {
                    return false;
                }
                _browserRulesData = ParseFile<BrowserRuls>(browserRulesFilePath);
                return _browserRulesData != null;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("RemoteConfiguration Read error", e);
                return false;
            }
        }

        private static bool ReadGeneralConfiguration()
        {
            try
            {
                if (_general != null)
                {
                    // already read file.
                    return true;
                }

                // Assigning through General rather than _general runs the change handling when a
                // new object is parsed.
                General = ReadConfiguration<GeneralConfig>(kGeneralFileName, true);
                return _general != null;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("RemoteConfiguration general Read error", e);
                return false;
            }
        }

        static bool VerifyConfiguration(ExtensionData extData, string resource)
        {
            try
            {
                // Checks one resource of the extension on disk with ContentVerifier, blocking on
                // the asynchronous result. Any reason other than NoFailure, or an exception,
                // counts as a failed check.
                using (var contentVerifier = new ContentVerifier(
                new ExtensionInfo()
                {
                    UID = extData.UID,
                    PathOnDisk = extData.PathOnDisk,
                    Version = extData.BasicMetadata.Version,
                    Unpacked = extData.IsUnpacked,
                },
                null, true, null))
                {
                    var result = contentVerifier.VerifyResource(resource).Result;

                    if (result != ContentVerifier.eFailureReason.NoFailure)
                    {
                        _logger.LogError(string.Format("'{0}' file verificaiton error {1}", resource, result));
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorEx($"remote config verificaitonError file '{resource}' error", e);
                return false;
            }
        }
        private static bool ReadGamesRadarConfiguration()
        {
            try
            {
                if (_gamesRadar != null)
                {
                    // already read file.
                    return true;
                }

                _gamesRadar = ReadConfiguration<GamesRadarConfig>(kGamesRadarFileName);
                return _gamesRadar != null;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("RemoteConfiguration games radar error", e);
                return false;
            }
        }
        private static T ReadConfiguration<T>(string filename, bool verify = false)where T: class
        {
            // default(T) is null because T is constrained to a class, so a missing file, a failed
            // verification or a failed parse all return null.
            T result = default(T);
            try
            {
                string filePath = GetConfigurationFile(filename, verify);

                if (string.IsNullOrEmpty(filePath))
                {
                    return result;
                }
                result = ParseFile<T>(filePath);
                return result;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("RemoteConfiguration general Read error", e);
                return result;
            }
        }

        private static T ParseFile<T>(string filepath)where T: class
        {
            try
            {
                string file = File.ReadAllText(filepath);
                // Read and parse errors are logged with the path and turned into null; JSON whose
                // content is null also deserializes to null.
                return JsonConvert.DeserializeObject<T>(file);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Parse remote file configuration file error: " + filepath, e);
                return default(T);
            }
        }

        private static void UpdateIxneviaGlobalExternallyConnectable()
        {
            try
            {
                // Register ixnevia file new locations
                string[] ixneviaExternallyConnectableDomains = 
                        RemoteConfiguration.GetGeneralConfig().IxneviaDomainExternallyConnectable;

                // With a null or empty domain list, nothing is registered.
                if (ixneviaExternallyConnectableDomains != null && ixneviaExternallyConnectableDomains.Length > 0)
                {
                    _logger.LogInfo("Update Ixnevia externally connectable " +
                        string.Join(",", ixneviaExternallyConnectableDomains));

                    IxneviaGlobalCORSPolicy.RegisterIxneviaGlobalExternallyConnectable(ixneviaExternallyConnectableDomains);
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Update Ixnevia externally connectable  error", e);
            }
        }
    }
}
