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
        Disconnected,
        // The names the MMORPG sign-in view model reads for the same states: authorizing, signed
        // in, and refused (a failed sign-in ends Disconnected).
        AuthorizingAccount = Connecting,
        AccountAuthorized = Connected,
        InvalidUserNameOrPassword = Disconnected
    }
}
