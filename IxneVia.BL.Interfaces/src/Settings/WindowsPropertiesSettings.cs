using Newtonsoft.Json;

namespace IxneVia.BL.Interfaces.Settings
{
    /// <summary>
    /// Stored properties of one app window, kept per app UID and window name
    /// (IExtensionSettings). IsNewSettting marks defaults that were never stored.
    /// </summary>
    public class WindowsPropertiesSettings
    {
        [JsonProperty("windowId")]
        public string WindowId { get; set; }

        [JsonProperty("uid")]
        public string UID { get; set; }

        [JsonIgnore]
        public bool IsNewSettting { get; set; }
    }
}
