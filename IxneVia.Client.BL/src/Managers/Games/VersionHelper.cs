namespace IxneVia.Client.BL.Managers.Games
{
    /// <summary>The client's own version, as the game support checks read it.</summary>
    internal static class VersionHelper
    {
        public static string CurrentVersion => LoginSession.CurrentVersion;
    }
}
