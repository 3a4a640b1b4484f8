/*
 * Exposes per-extension settings backed by the LevelDB Storage passed in at construction. The list
 * and path properties map their C# names to storage keys built from their JsonProperty names with
 * the extensions prefix. They raise PropertyChanged after each successful write. E-mail hashes and
 * per-window properties are stored under keys built from the extension id. Manifest overwrites use
 * the logged-in session's generic settings instead of this storage.
 */
using Newtonsoft.Json;
using IxneVia.BL.Interfaces.Settings;
using IxneVia.BL.Interfaces.Settings.Extensions;
using IxneVia.Client.BL.Framework.Leveldb;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace IxneVia.Client.BL.Managers.Settings.Extensions
{
    public class ExtensionSettings : IExtensionSettings
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();

        public event PropertyChangedEventHandler PropertyChanged;

        private readonly Storage _settingsDB;
        private const string kExtensionsSettingNamespace = "extensions";
        /// <summary>
        /// {0} is the extension id; for example, id abc gives extensions.abc.overwrites.manifest.
        /// </summary>
        private const string kExtensionManifestOverwrites = kExtensionsSettingNamespace + ".{0}." + "overwrites.manifest";

        internal ExtensionSettings(Storage settingsDB)
        {
            this._settingsDB = settingsDB;
        }


        #region Properties (JsonProperty)

        /// <summary>
        /// Stored under extensions.installed. The setter discards the success flag returned by
        /// SetProperty.
        /// </summary>
        [JsonProperty("installed")]
        public List<ODKv2ExtensionSettings> Installed
        {
            get
            {
                return this.GetProperty<List<ODKv2ExtensionSettings>>("Installed");
            }
            set
            {
                this.SetProperty<List<ODKv2ExtensionSettings>>("Installed", value);
            }
        }

        [JsonProperty("installed_unpacked")]
        public List<ODKv2UnpackedExtensionSettings> InstalledUnpackedExtensions
        {
            get
            {
                return this.GetProperty<List<ODKv2UnpackedExtensionSettings>>("InstalledUnpackedExtensions");
            }
            set
            {
                this.SetProperty<List<ODKv2UnpackedExtensionSettings>>("InstalledUnpackedExtensions", value);
            }
        }

        [JsonProperty("last_unpacked_packages_path")]
        public string LastUnpackedPackagesPath
        {
            get { return this.GetProperty<string>("LastUnpackedPackagesPath"); }
            set { this.SetProperty<string>("LastUnpackedPackagesPath", value); }
        }

        [JsonProperty("last_installed_packages_path")]
        public string LastInstalledPackagesPath
        {
            get { return this.GetProperty<string>("LastInstalledPackagesPath"); }
            set { this.SetProperty<string>("LastInstalledPackagesPath", value); }
        }

        #endregion

        /// <summary>
        /// Generic property (get) 
        /// </summary>
        /// <typeparam name="T">Return type</typeparam>
        /// <param name="propertyName">Property name as represented in LevelDB</param>
        /// <returns></returns>
        private T GetProperty<T>(string propertyName)
        {
            string dbKeyName = ConvertPropertyNameToDBKey(propertyName);
            // Reads the raw stored text and deserializes it into T with the Deserialize extension.
            return this._settingsDB.Get(dbKeyName).Deserialize<T>();
        }

        /// <summary>
        /// Generic property (set)
        /// </summary>
        /// <typeparam name="T">Property type</typeparam>
        /// <param name="propertyName">Property name as represented in LevelDB</param>
        /// <param name="propertyValue">New value</param>
        /// <returns></returns>
        private bool SetProperty<T>(string propertyName, T propertyValue)
        {
            string dbKeyName = ConvertPropertyNameToDBKey(propertyName); ;
            bool isSuccess = this._settingsDB.Put<T>(dbKeyName, propertyValue);

            // PropertyChanged carries the C# property name, not the storage key, and fires only
            // after a successful write.
            if (isSuccess)
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            return isSuccess;
        }

        /// <summary>
        /// Static, so every instance shares the name-to-key mapping, which fills on the first use
        /// of each property.
        /// </summary>
        private static readonly Dictionary<string, string> _propertyNamesCache = new Dictionary<string, string>();

        /// <summary>
        /// Converts property name to LevelDB key name based on property "JsonProperty" attribute
        // + reduce reflection usage (using cache)
        /// </summary>
        /// <param name="propertyName">Class property name</param>
        /// <returns>LevelDB key name</returns>
        private string ConvertPropertyNameToDBKey(string propertyName)
        {
            string dbKeyName = String.Empty;

            try
            {
                // On a miss TryGetValue resets dbKeyName to null, so a property without a
                // JsonProperty name yields null rather than String.Empty. Only resolved keys are
                // cached.
                if (_propertyNamesCache?.TryGetValue(propertyName, out dbKeyName) != true)
                {
                    PropertyInfo propInfo = this.GetType().GetProperty(propertyName);
                    string propertyAlias = propInfo?.GetCustomAttribute<JsonPropertyAttribute>()?.PropertyName;

                    if (!String.IsNullOrEmpty(propertyAlias))
                    {
                        // For example, InstalledUnpackedExtensions with alias installed_unpacked
                        // becomes extensions.installed_unpacked.
                        dbKeyName = kExtensionsSettingNamespace + '.' + propertyAlias;

                        _propertyNamesCache.Add(propertyName, dbKeyName);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to convert property " + propertyName, ex);
            }

            return dbKeyName;
        }

        private const string kExtensionEmail = "email";

        /// <summary>
        /// Static, so it reads through LoginSession's settings manager and not an instance's
        /// storage. It returns false with a null result when there is no session or manager, when
        /// the extension data or its UID is missing, or when nothing is stored.
        /// </summary>
        public static bool GetManifestOverrides(ExtensionData extData, out ManifestOverwriteSettings menifestOverride)
        {
            menifestOverride = null;
            if (LoginSession.Instance == null || extData == null || string.IsNullOrEmpty(extData.UID)) return false;
            var manager = LoginSession.Instance.SettingsManager;
            if (manager == null) return false;
            var key = string.Format(kExtensionManifestOverwrites, extData.UID);
            menifestOverride = manager.GenericSettings.Get<ManifestOverwriteSettings>(key);
            return menifestOverride != null;
        }

        public static bool SetManifestOverwrites(string extensionId, ManifestOverwriteSettings menifestOverride)
        {
            if (LoginSession.Instance == null || string.IsNullOrEmpty(extensionId)) return false;
            var manager = LoginSession.Instance.SettingsManager;
            if (manager == null) return false;
            var key = string.Format(kExtensionManifestOverwrites, extensionId);
            // A null settings object deletes the stored overwrites instead of storing null.
            if (menifestOverride == null)
            {
                return manager.GenericSettings.Delete(key);
            }
            try
            {
                var value = JsonConvert.SerializeObject(menifestOverride);
                return manager.GenericSettings.Put(key, value);

            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Fail to serialize ab-testing parameters:" + menifestOverride.ToString(), ex);
                return false;
            }
        }

        public bool SetExtensionEmailHashes(string extensionId, EmailHashes emailHashes)
        {
            string dbKey = GetExtensionEmailHashesDBKey(extensionId);

            // When all three hashes are null the key is removed instead of an empty record being
            // stored. emailHashes itself must not be null, since its fields are read directly.
            if (emailHashes.SHA256 == null
                && emailHashes.SHA1 == null
                && emailHashes.MD5 == null)
            {
                return _settingsDB.Delete(dbKey);
            }

            return _settingsDB.Put<EmailHashes>(dbKey, emailHashes);
        }

        public EmailHashes GetExtensionEmailHashes(string extensionId)
        {
            var dbKey = this.GetExtensionEmailHashesDBKey(extensionId);
            return _settingsDB.Get<EmailHashes>(dbKey);
        }

        private string GetExtensionEmailHashesDBKey(string extensionID)
        {
            // For example, extension abc gives extensions.abc.email.
            return kExtensionsSettingNamespace + '.' + extensionID + '.' + kExtensionEmail;
        }

        #region Windows Properties

        private const string kExtensionWindowsProperties = "windows";

        /// <summary>
        /// All windows of one extension share one serialized dictionary keyed by window id. A null
        /// result is treated as "nothing stored" by GetExtensionWindowProperties and by the
        /// setters.
        /// </summary>
        public Dictionary<string, WindowsPropertiesSettings> GetExtensionWindowsProperties(string extensionID)
        {
            string dbKey = GetExtensionWindowPropertiesDBKey(extensionID);
            string strValue = _settingsDB.Get(dbKey);
            Dictionary<string, WindowsPropertiesSettings> windowsProps = strValue.Deserialize<Dictionary<string, WindowsPropertiesSettings>>();

            return windowsProps;
        }

        public WindowsPropertiesSettings GetExtensionWindowProperties(string extensionID, string windowID)
        {
            Dictionary<string, WindowsPropertiesSettings> windowProps = this.GetExtensionWindowsProperties(extensionID);

            if ((windowProps == null) || (!windowProps.ContainsKey(windowID)))
            {
                return null;
            }

            return windowProps[windowID];
        }

        /// <summary>
        /// Read-modify-write of the whole dictionary: the window's entry is added or replaced, and
        /// the full map is written back under extensions.&lt;id&gt;.windows.
        /// </summary>
        public bool SetExtensionWindowProperties(string extensionID, string windowID, WindowsPropertiesSettings properties)
        {
            Dictionary<string, WindowsPropertiesSettings> propsMap = this.GetExtensionWindowsProperties(extensionID);

            if (propsMap == null)
            {
                propsMap = new Dictionary<string, WindowsPropertiesSettings>();
            }

            propsMap[windowID] = properties;

            string dbKey = GetExtensionWindowPropertiesDBKey(extensionID);

            return _settingsDB.Put(dbKey, propsMap.Serialize());
        }

        /// <summary>
        /// With nothing stored there is nothing to remove, so it reports success. Otherwise the map
        /// is rewritten even when the window id was not present.
        /// </summary>
        public bool DeleteExtensionWindowProperties(string extensionID, string windowID)
        {
            Dictionary<string, WindowsPropertiesSettings> propsMap = this.GetExtensionWindowsProperties(extensionID);

            if (propsMap == null)
            {
                return true;
            }

            propsMap.Remove(windowID);

            string dbKey = GetExtensionWindowPropertiesDBKey(extensionID);

            return _settingsDB.Put(dbKey, propsMap.Serialize());
        }

        /// <summary>
        /// Removes the whole dictionary, that is, the properties of every window of the extension.
        /// </summary>
        public bool DeleteExtensionWindowsProperties(string extensionID)
        {
            string dbKey = GetExtensionWindowPropertiesDBKey(extensionID);

            return _settingsDB.Delete(dbKey);
        }

        private string GetExtensionWindowPropertiesDBKey(string extensionID)
        {
            return kExtensionsSettingNamespace + '.' + extensionID + '.' + kExtensionWindowsProperties;
        }

        #endregion
    }

    /// <summary>
    /// Each flag is nullable, so a stored overwrite can leave a flag unset, which is distinct from
    /// false.
    /// </summary>
    public class ManifestOverwriteSettings
    {
        public bool? DisableDockbutton { get; set; }
        public bool? HideFromStore { get; set; }
        public bool? AddToTrayMenu { get; set; }
    }
}
