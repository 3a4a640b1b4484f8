/*
 * Serializable snapshot of one app's state for JSON output: manifest fields, metadata, and
 * install, load and run flags. Only IsWebApp, IsLaunchable and HasDevTools are computed, and the
 * rest are plain settable values. Nothing here derives one flag from another, so whoever fills the
 * object must keep pairs such as HasOptionsPage and OptionsPage consistent. The explicit container
 * property hands back this same instance.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.Enums.Converters;
using IxneVia.Client.CommonUtils;
using IxneVia.BL.Interfaces.ODKv2.AppSettings;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.Client.CommonUtils.Utils;
using Ixnevia.Extensions;

namespace IxneVia.Client.BL.ODKAdapters
{
    /// <summary>
    /// Serializable snapshot of an app. Unlike ExtensionData, Type is written by
    /// StringEnumConverter, "meta" must be present, and the display and runtime flags are plain
    /// settable values.
    /// </summary>
    public class ExtensionDataInternal : IInternalExtensionData, IExtensionDataContainer
    {
        #region Serialize properties

        [JsonProperty("manifest_version", Required = Required.Always)]
        public double ManifestVersion { get; set; }

        /// <summary>
        /// Read and written through DeclaredNameEnumConverter, not the ExtensionTypeJsonConverter
        /// that ExtensionData uses for the same key.
        /// </summary>
        [JsonProperty("type", Required = Required.Always)]
        [JsonConverter(typeof(DeclaredNameEnumConverter))]
        public ExtensionType Type { get; set; }

        [JsonIgnore]
        public bool IsWebApp => Type == ExtensionType.ReactApp || Type == ExtensionType.WebApp;

        /// <summary>
        /// Deserialization fails when "meta" is missing, unlike ExtensionData, which allows null
        /// there. ToString relies on this being set.
        /// </summary>
        [JsonProperty("meta", Required = Required.Always)]
        public ExtensionMetadata Metadata { get; set; }

        /// <summary>
        /// No JsonProperty attribute, so Json.NET writes it under the property name "UID" itself.
        /// </summary>
        public string UID { get; set; }

        [JsonProperty("is_unpacked")]
        public bool IsUnpacked { get; set; }

        [JsonProperty("path_on_disk")]
        public string PathOnDisk { get; set; }

        /// <summary>
        /// Always true whatever the Type, unlike ExtensionData, where it depends on the type.
        /// </summary>
        [JsonProperty("is_launchable")]
        public bool IsLaunchable { get { return true; } }

        /// <summary>
        /// True only for ReactApp and WebApp, so WebAppOnline and WebAppOnlineUrl report false.
        /// </summary>
        [JsonProperty("has_devtools")]
        public bool HasDevTools => IsWebApp;

        [JsonProperty("is_enabled")]
        public bool IsEnabled { get; set; }

        [JsonProperty("load_error")]
        public bool LoadError { get; set; }

        /// <summary>
        /// Set on its own and not computed from OptionsPage as it is in ExtensionData.
        /// </summary>
        [JsonProperty("has_options_page")]
        public bool HasOptionsPage { get; set; }

        [JsonProperty("options_page")]
        public string OptionsPage { get; set; }

        [JsonProperty("is_running")]
        public bool IsRunning { get; set; }

        [JsonProperty("is_bundled")]
        public bool IsBundled { get; set; }

        [JsonProperty("windows")]
        public string[] Windows { get; set; }

        [JsonConverter(typeof(MyVersionJsonConverter))]
        [JsonProperty("pending_version")]
        public Version PendingUpdateVersion { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("game_targeting")]
        public GameTargetingData GameTargeting { get; set; }

        [JsonProperty("permissions")]
        [JsonConverter(typeof(MyPermissionsConverter))]
        public Permissions Permissions { get; set; }

        [JsonProperty("open_dev_tools")]
        public bool OpenDevTools { get; set; }
        #endregion

        [JsonIgnore]
        IInternalExtensionData IExtensionDataContainer.ExtensionData => this;

        public override string ToString()
        {
            // Throws if Metadata is null, which can happen when the object was built outside
            // deserialization.
            return $"{Metadata.Name} ({UID})";
        }

    }
}
