/*
 * Defines the serializable record of a locally installed app and, as a subclass, a skin app that
 * adds an active flag and its set of components. Version goes through a custom JSON converter and
 * InstallState is written by name via StringEnumConverter. PathOnDisk and IconPathOnDisk are
 * excluded from JSON by JsonIgnore and must be filled in after deserialization.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Enums.Converters;

namespace IxneVia.BL.Interfaces.Service
{
    /// <summary>
    /// KnownType lets DataContractSerializer accept a LocalSkinData wherever a LocalAppData is
    /// declared.
    /// </summary>
    [Serializable]
    [KnownType(typeof(LocalSkinData))]
    public class LocalAppData
    {
        public string UID { get; set; }
        public string Name { get; set; }
        public string Author { get; set; }
        [JsonConverter(typeof(MyVersionJsonConverter))]
        public Version Version { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public eInstallState InstallState { get; set; }
        
        public string[] Categories { get; set; }
        public bool IsUnpacked { get; set; }

        [JsonIgnore]
        public string PathOnDisk { get; set; }
        [JsonIgnore]
        public string IconPathOnDisk { get; set; }

        public AppType AppType { get; set; }
        public bool IsCurrentlyInDock { get; set; }

        #region overrides
        public override string ToString()
        {
            // Returns Name as is, which is null when no name was set.
            return Name;
        }
        #endregion overrides
    }

    [Serializable]
    public class SkinComponents
    {
        public bool HasDock { get; set; }
        public bool HasFps { get; set; }
        public bool HasWindows { get; set; }
        public bool HasSounds { get; set; }
        public bool HasCursors { get; set; }
        public bool HasColors { get; set; }
    }

    [Serializable]
    [KnownType(typeof(LocalAppData))]
    public class LocalSkinData : LocalAppData
    {
        public bool IsActive { get; set; }
        public SkinComponents Components { get; set; }
    }
}
