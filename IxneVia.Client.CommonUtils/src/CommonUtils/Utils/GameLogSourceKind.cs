namespace IxneVia.Client.CommonUtils.Utils
{
    /// <summary>
    /// What kind of files a GameLogSource holds.
    /// </summary>
    public enum GameLogSourceKind
    {
        Logs,
        Dumps
    }
}
