namespace IxneVia.Client.CommonUtils.FirstRun
{
    /// <summary>
    /// The choices the installer leaves in FirstRun.xml for the client's first start.
    /// </summary>
    public class FirstRunData
    {
        public string Language;
        public bool NoAds;
    }
}
