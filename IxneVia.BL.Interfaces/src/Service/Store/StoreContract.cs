/*
 * Defines the serializable data shapes exchanged with the store side, plus two shared string
 * constants, one of them a pipe name. Most types are plain property bags that Json.NET reads and
 * writes. Some fix their JSON names with JsonProperty, while the rest are written under their C#
 * property names as they stand. A few members use converters, JsonIgnore or computed getters, so
 * their JSON form differs from the property itself. LocalSkinData extends LocalAppData, and the
 * KnownType attributes let a DataContract serializer accept either type where the other is
 * declared.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.CommonUtils.ClassExtensions;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.BL.Interfaces.ODKv2.AppSettings;
using IxneVia.BL.Interfaces.Enums.Converters;

namespace IxneVia.BL.Interfaces.Service.Store
{
    public static class Consts
    {
        public static string k_IxneviaPipeName = "IXNEVIA_DOCK_STORE_PIPE";
        public static string k_StoreConnected = "Dock_Store_Connection_Initialized";
    }

    [Serializable]
    public class HotkeyInformation
    {
        [JsonProperty ( "name" )]
        public string Name { get; set; }

        [JsonProperty ( "enabled" )]
        public bool Enabled { get; set; }
    }

    [Serializable]
    public class InstalledGameData
    {
        public int GameId { get; set; }
        public string GameName { get; set; }

        /// <summary>
        /// Read and written through DateTimeIsoConverter rather than Json.NET's default date
        /// handling.
        /// </summary>
        [JsonConverter(typeof(DateTimeIsoConverter))] 
        public DateTime LastPlayed { get; set; }

        public bool IsCurrentlyPlayedByLoggedInUser { get; set; }
        public long TotalTimeInSeconds { get; set; }
        public string GameGenres { get; set; }

        public override string ToString() { return $"{GameId} - {GameName}"; }
    }

    [Serializable]
    [KnownType(typeof(LocalSkinData))]
    public class LocalAppData
    {
        public string UID { get; set; }
        public string Name { get; set; }
        public string Author { get; set; }

        /// <summary>
        /// Version goes through MyVersionJsonConverter instead of default object serialization.
        /// </summary>
        [JsonConverter(typeof(MyVersionJsonConverter))]
        public Version Version { get; set; }

        /// <summary>
        /// StringEnumConverter writes the enum member's name instead of its number, and accepts the
        /// name when reading.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Enums.eInstallState InstallState { get; set; }

        public string[] Categories { get; set; }

        /// <summary>
        /// Determines if the app is on folder (unpack), or .opk
        /// </summary>
        public bool IsUnpacked { get; set; }

        /// <summary>
        /// JsonIgnore keeps both disk paths out of the JSON, so a deserialized instance has them
        /// null until they are set locally.
        /// </summary>
        [JsonIgnore]
        public string PathOnDisk { get; set; }

        [JsonIgnore]
        public string IconPathOnDisk { get; set; }

        public AppType AppType { get; set; }

        public bool IsCurrentlyInDock { get; set; }

        public bool HasDesktopShortcut { get; set; }
        public bool CanHaveDesktopShortcut { get; set; }

        public GameTargetingData GameTargeting { get; set; }

        public LaunchEvent[] LaunchEvents { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Inherits every LocalAppData property and adds the active flag and the component flags.
    /// </summary>
    [Serializable]
    [KnownType(typeof(LocalAppData))]
    public class LocalSkinData : LocalAppData
    {
        public bool IsActive { get; set; }
        public SkinComponents Components { get; set; }
    }

    [Serializable]
    public class PromoMessageData
    {
        public string Url { get; set; }
        public int HorizontalMarginPercentage { get; set; }
        public int VerticalMarginPercentage { get; set; }
    }

    [Serializable]
    public class RunningGameData
    {
        /// <summary>
        /// Lower-case property names become the JSON names id, width and height exactly as written.
        /// </summary>
        public int id { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    [Serializable]
    public class SkinComponents
    {
        public bool HasDock { get; set; }
        public bool HasFps {get; set; }
        public bool HasWindows { get; set; }
        public bool HasSounds { get; set; }
        public bool HasCursors { get; set; }
        public bool HasColors { get; set; }
    }

    [Serializable]
    public class SocalLoginData
    {
        public string status { get; set; }

        public Enums.eCSConnectionStatus connectionStatusCode { get; set; } 
        /// <summary>
        /// Computed on every read from connectionStatusCode through GetDeclaredName. It has no
        /// setter, so Json.NET writes it but skips it on input.
        /// </summary>
        public string connectionStatus => this.connectionStatusCode.GetDeclaredName();

        public string username { get; set; }
        public string token { get; set; }
        public bool suspended { get; set; }
        public string relayData { get; set; } // JSON Blob with the social/computed relations
    }

    [Serializable]
    public class StoreGameSettings
    {
        /// <summary>
        /// Nests the game's info and its ODKv2 settings under the JSON keys info and settings.
        /// </summary>
        [JsonProperty("info")]
        public StoreGameSettingsInfo Info { get; set; }
        [JsonProperty("settings")]
        public ODKv2.GameSettings Settings { get; set; }

        public override string ToString()
        {
            // Shows only Info.Name, so it needs Info to be set.
            return $"{Info.Name}";
        }
    }

    [Serializable]
    public class StoreGameSettingsInfo
    {
        [JsonProperty("classId")]
        public int ClassId { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }
        [JsonProperty("shortName")]
        public string ShortName { get; set; }
        [JsonProperty("genres")]
        public string Genres { get; set; }
        [JsonProperty("currentlyPlayed")]
        public bool CurrentlyPlayed { get; set; }
        [JsonProperty("launcherIds")]
        public int[] LauncherIds { get; set; }
    }
}
