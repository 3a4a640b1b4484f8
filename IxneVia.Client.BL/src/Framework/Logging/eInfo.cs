namespace IxneVia.Client.BL.Framework.Logging
{
    /// <summary>
    /// The names of the diagnostic fields attached to log entries and reports; each is used as
    /// its string form.
    /// </summary>
    public enum eInfo
    {
        Username,
        IxneviaUsername,
        IxneviaVersion,
        IxneviaChannel,
        OSVersion,
        OSBuild,
        OSReleaseId,
        NetFramework,
        MachineGuid,
        Language,
        BrowserDisplayScaleFactor,
        FlashVersion,
        Resolution,
        Monitors,
        NumberOfScreens,
        IsLaptop,
        CPUInfo,
        GPU,
        GPUDriver,
        RAMSize,
        ExtensionInfo,
        BundledExtensionInfo
    }
}
