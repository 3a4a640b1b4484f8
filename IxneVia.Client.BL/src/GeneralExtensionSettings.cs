namespace IxneVia.Client.BL
{
    /// <summary>
    /// An app's general settings, kept by LoginSession.NewSettingManager and read and written by
    /// the apps' settings API: the channel the app was installed from.
    /// </summary>
    public class GeneralExtensionSettings
    {
        public string AppChannel { get; set; }
    }
}
