using System.Collections.Generic;
using System.Drawing;
using Newtonsoft.Json;

namespace IxneVia.Client.BL.ODKAdapters
{
    /// <summary>
    /// The data of a touch-control app (ExtensionType.TCApp): the game class it belongs to and the
    /// desktop icon, relative to the app's folder.
    /// </summary>
    public class TouchControlSettings
    {
        /// <summary>The app's store id (its redemption is looked up by it).</summary>
        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("game_class_id")]
        public int GameClassID { get; set; }

        [JsonProperty("desktop_icon_path")]
        public string DesktopIconPath { get; set; }

        /// <summary>The app's skins by name (TCManager, the settings window).</summary>
        [JsonProperty("skins")]
        public Dictionary<string, TouchControlSkinSettings> Skins { get; set; } = new Dictionary<string, TouchControlSkinSettings>();

        [JsonProperty("default_skin")]
        public string DefaultSkinName { get; set; }

        /// <summary>Images of the settings window, loaded from the app's folder.</summary>
        [JsonIgnore]
        public Bitmap SettingsBackgroundImage { get; set; }

        [JsonIgnore]
        public Bitmap SettingsLargeIcon { get; set; }

        [JsonIgnore]
        public Bitmap SettingsScreenshotImage { get; set; }
    }

    /// <summary>The data of a touch-control skin app; validated like a touch-control app.</summary>
    public class TouchControlSkinSettings
    {
        /// <summary>The skin's configuration file, relative to the app's folder.</summary>
        [JsonProperty("config_file")]
        public string ConfigFilePath { get; set; }

        [JsonIgnore]
        public Bitmap PreviewImagePath { get; set; }

        [JsonIgnore]
        public Bitmap IconPath { get; set; }
    }
}
