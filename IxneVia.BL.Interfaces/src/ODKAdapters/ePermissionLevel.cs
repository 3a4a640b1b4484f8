namespace IxneVia.Client.BL.ODKAdapters
{
    /// <summary>
    /// Permission level stored with an installed app (ODKv2ExtensionSettings.PL, ODKAddInSettings.PL).
    /// </summary>
    public enum ePermissionLevel
    {
    }
}
