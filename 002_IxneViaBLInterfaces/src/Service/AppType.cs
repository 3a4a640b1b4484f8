namespace IxneVia.BL.Interfaces.Service
{
    /// <summary>
    /// All is 0, the default, and matches both apps and skins when listing.
    /// </summary>
    public enum AppType
    {
        All,
        App,
        Skin
    }
}
