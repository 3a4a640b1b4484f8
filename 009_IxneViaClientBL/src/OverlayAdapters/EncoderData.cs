namespace IxneVia.Client.BL.OverlayAdapters
{
    /// <summary>
    /// Lowercase member names match the serialized form.
    /// </summary>
    public class EncoderData
    {
        public string name { get; set; }
        public string display_name { get; set; }
        public bool enabled { get; set; }
        public string[] presets { get; set; }
    }
}
