namespace IxneVia.Client.BL.TeamSpeakAdapters
{
    /// <summary>
    /// The TeamSpeak 3 client process as the service sees it. The order matters: the service raises
    /// only statuses below Running to Running, so the statuses after it are kept.
    /// </summary>
    public enum eTeamSpeakProcessStatus
    {
        NotInstalled,
        NotRunning,
        ErrorWhileTryingToRunProcess,
        VC100ModuleMissing,
        Initializing,
        Loading,
        Running,
        RunningWithPluginError,
        Injected,
    }

    /// <summary>
    /// The link between the client and the TeamSpeak helper.
    /// </summary>
    public enum eTCConnectionStatus
    {
        Disconnected,
        Connecting,
        ConnectedToTeamSpeak,
        ConnectedToChannel,
        ConnectionError,
        ConnectionPluginError,
    }

    /// <summary>
    /// Why a channel member was reported as changed.
    /// </summary>
    public enum eTCUserChangedReason
    {
        EnteredChannel,
        LeftChannel,
        PropertiesChanged,
    }
}
