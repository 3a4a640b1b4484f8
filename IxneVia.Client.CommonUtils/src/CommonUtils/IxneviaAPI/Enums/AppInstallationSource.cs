namespace IxneVia.Client.CommonUtils.IxneviaAPI.Enums
{
    /// <summary>
    /// Where an app's installation came from; reported with the install and used to decide
    /// whether a freshly installed app is launched.
    /// </summary>
    public enum AppInstallationSource
    {
        App,
        Store,
        OpenApp,
        Launch,
        Restore,
        Repair,
        SlientPatch,
        CrxExtract
    }
}
