using Newtonsoft.Json;

namespace IxneVia.Client.BL.ODKAdapters
{
    /// <summary>
    /// The data of a touch-control app (ExtensionType.TCApp): the game class it belongs to and the
    /// desktop icon, relative to the app's folder.
    /// </summary>
    public class TouchControlSettings
    {
        [JsonProperty("game_class_id")]
        public int GameClassID { get; set; }

        [JsonProperty("desktop_icon_path")]
        public string DesktopIconPath { get; set; }
    }

    /// <summary>The data of a touch-control skin app; validated like a touch-control app.</summary>
    public class TouchControlSkinSettings
    {
    }
}
