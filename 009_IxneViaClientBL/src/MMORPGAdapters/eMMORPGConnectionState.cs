namespace IxneVia.Client.BL.MMORPGAdapters
{
    /// <summary>
    /// Members follow the connection lifecycle in order. Idle, value 0, is the default before
    /// initialization.
    /// </summary>
    public enum eMMORPGConnectionState
    {
        Idle,
        /// <summary>
        /// After the addon is initialized
        /// </summary>
        Initialized,
        /// <summary>
        /// After LoadMixin
        /// </summary>
        Connecting,
        /// <summary>
        /// Connected to the game
        /// </summary>
        Connected,
        /// <summary>
        /// When GoalReached / ReachGoal or Shutdown is called
        /// </summary>
        Disconnected
    }
}
