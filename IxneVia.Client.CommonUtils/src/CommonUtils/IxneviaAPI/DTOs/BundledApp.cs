namespace IxneVia.Client.CommonUtils.IxneviaAPI.DTOs
{
    /// <summary>
    /// An app the installer bundled, installed on the first run.
    /// </summary>
    public class BundledApp
    {
        public string UID { get; set; }
    }
}
