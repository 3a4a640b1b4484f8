namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// Whether a watched program's process is running.
    /// </summary>
    public enum eProcessExecutionStatus
    {
        NotRunning,
        Running
    }
}
