namespace IxneVia.Client.CommonUtils
{
    /// <summary>
    /// Commands the setup and service process is started with.
    /// </summary>
    public enum eSetupCommand
    {
        None,
        Install,
        Uninstall,
        Update,
        GameListDelta,
        WriteIdleTime
    }

    /// <summary>
    /// Who started the setup and service process (passed as /OriginRunningFrom).
    /// </summary>
    public enum eRunningSource
    {
        Unknown,
        SCM,
        Client,
        ManualCheckForUpdates
    }
}
