/*
 * Wraps one LevelDB store of string settings and refuses reads and writes with null or false until
 * the store passes its initialization check. Typed reads add JSON deserialization on top of the
 * raw string Get. Per-extension settings are stored as JSON under keys from GenericSettingKeys,
 * which joins a group and a name with a dot. A second store for installed apps' settings opens
 * lazily the first time Extensions is read. The constructor only logs when the main store is
 * missing or fails to initialize, so a failed manager still exists and answers with null or false.
 */
using Newtonsoft.Json;
using IxneVia.BL.Interfaces;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Leveldb;
using IxneVia.BL.Interfaces.Settings;
using IxneVia.Client.BL.Managers.Settings.Extensions;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL.Managers
{
    public class GenericSettingManager : IGenericSettingManager
    {
        public string Get(string key)
        {
            if (!_storage.InitializationCheck())
                return null;

            return _storage.Get(key);
        }

        public bool Put(string key, string data)
        {
            if (!_storage.InitializationCheck())
                return false;

            return _storage.Put(key, data);
        }

        public bool Delete(string key)
        {
            if (!_storage.InitializationCheck())
                return false;

            return _storage.Delete(key);
        }

        public T Get<T>(string key) where T : class
        {
            // Null covers both an unready store and a missing key, and an empty stored string
            // counts the same, so callers cannot tell these cases apart.
            var strData = Get(key);
            if (string.IsNullOrEmpty(strData))
                return null;
            
            // Strings come back as stored, because a plain value such as abc is not valid JSON and
            // would fail to deserialize.
            if (typeof(T) == typeof(string))
                return strData as T;
            
            try
            {
                return JsonConvert.DeserializeObject<T>(strData);
            }
            catch(System.Exception ex)
            {
                // A malformed value is logged with its key and raw text and gives null instead of
                // an exception.
                _logger.LogErrorEx($"Fail to Deserialize setting '{key}': |{strData}|", ex);
            }

            return null;
        }

        public System.Collections.Generic.IEnumerable<string> GetKeys()
        {
            if (!_storage.InitializationCheck())
                return null;

            // Returns null, not an empty sequence, when the store is not ready.
            return _storage.GetKeysEnumerator();
        }
        
        /// <summary>The app's general settings (its install channel), or null when storage isn't ready.</summary>
        public GeneralExtensionSettings GetExtensionSettings(string extensionId)
        {
            if (!_storage.InitializationCheck())
                return null;

            // Missing or unparsable stored settings fall back to a fresh default object, so null
            // here only means the store is not ready.
            return Get<GeneralExtensionSettings>(GenericSettingKeys.ExtensionSettingsKey(extensionId)) ?? new GeneralExtensionSettings();
        }

        public NewSettings.SettingsSetResult SetExtensionSettings(string extensionId, GeneralExtensionSettings settings)
        {
            // No readiness check is needed here, because Put already returns false on an unready
            // store and that becomes the failure result.
            if (Put(GenericSettingKeys.ExtensionSettingsKey(extensionId), JsonConvert.SerializeObject(settings)))
                return new NewSettings.SettingsSetResult();

            return new NewSettings.SettingsSetResult(false, "Failed to store extension settings");
        }

        /// <summary>The channel the app was installed from (stored at install time), or null.</summary>
        public string GetExtensionChannel(string extensionId)
        {
            return GetExtensionSettings(extensionId)?.AppChannel;
        }

        /// <summary>The installed apps' settings, in their own settings database.</summary>
        public IExtensionSettings Extensions => m_Extensions.Value;

        /// <summary>
        /// Lazy defers opening the second database until Extensions is first read. Its default
        /// thread-safety mode builds only one instance even if several threads race on that first
        /// read.
        /// </summary>
        private readonly System.Lazy<IExtensionSettings> m_Extensions =
            new System.Lazy<IExtensionSettings>(() => new ExtensionSettings(new Storage(kExtensionsDBName)));

        private const string kExtensionsDBName = "extension_settings.db";

        internal GenericSettingManager()
        {
            _storage = new LevelDBStorage(new LevelDBStorage.Options
                    {
                        databaseName = kDBName,
                        folder = SettingsManager.IxneviaSettingsFolder,
                        schemaVersion = kDBSchemaVersion
                    });
            // Existence is checked only for logging, and nothing here branches on it.
            if (!_storage.Exists())
            {
                _logger.LogInfo("Generic Settings storage doesn't exist - creating it now...");
            }

            // A failed check is logged, not thrown. Each later call runs the check again and
            // returns null or false if it still fails.
            if (!_storage.InitializationCheck())
            {
                _logger.LogCritical("failed to initialize {0} storage!", kDBName);
                return;
            }
        }

        private const string kDBName = "generic_settings.db";
        private const int kDBSchemaVersion = 1;
        private LevelDBStorage _storage;

        private static readonly ILogger _logger = LogHelper.GetLogger();
    }
    
    /// <summary>
    /// Catalogue of setting keys. Each Key renders as group.name, so LoginToken becomes
    /// login.token.
    /// </summary>
    public static class GenericSettingKeys
    {
        public class Key
        {
            public Key(string group, string name)
            {
                Group = group;
                Name = name;
            }

            /// <summary>
            /// Lets a Key be passed straight to the string-keyed Get, Put and Delete methods.
            /// </summary>
            public static implicit operator string(Key key)
            {
                return key.ToString();
            }

            public override string ToString()
            {
                // Nothing is escaped, so a name may itself contain dots, as the per-uid URL
                // parameter keys do.
                return $"{Group}.{Name}";
            }

            public string Group;
            public string Name;
        }

        private const string kLoginGroup = "login";
        public static readonly Key LoginToken = new Key(kLoginGroup, "token");
        public static readonly Key IsDev = new Key(kLoginGroup, "dev");
        
        private const string kLegalGroup = "legal";
        public static readonly Key GdprAcknowledged = new Key(kLegalGroup, "gdpr-acknowledged");

        public static readonly Key GdprPending = new Key(kLegalGroup, "gdpr-pending");
        public static readonly Key CmpKey = new Key(kLegalGroup, "cmp");

        private const string kInstallationGroup = "install_params";
        public static readonly Key URLParams = new Key(kInstallationGroup, "url-params");
        public static readonly Key SelectedExtension = new Key(kInstallationGroup, "selected-ext");
        private const string kUrlParams = "url-params";

        private const string kHardwareGroup = "hardware";
        /// <summary>
        /// Extends the URLParams key with a uid, so uid x gives install_params.url-params.x.
        /// </summary>
        public static Key UrlParamsWithExtensionKey(string uid)
        {
            return new Key(kInstallationGroup, $"{kUrlParams}.{uid}");
        }
        /// <summary>Per-extension general settings, e.g. uid "abc" gives "extensions.abc".</summary>
        public static Key ExtensionSettingsKey(string uid)
        {
            return new Key("extensions", uid);
        }
        public static readonly Key CollectionEnabled = new Key(kHardwareGroup, "collection-enabled");
        public static readonly Key HardwareFlags = new Key(kHardwareGroup, "flags");
    }
}
