namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// Success is the first member, so it has the value 0.
    /// </summary>
    public enum eLoginResult
    {
        Success,
        WrongCredentials,
        NoInternet,
        GeneralCommunicationError,
        GeneralError,
        /// <summary>Already signed in.</summary>
        LoggedIn,

        // The names the older sign-in views use for the results above.
        LoginFailed = WrongCredentials,
        NoConnection = NoInternet,
        ContactTimeout = GeneralCommunicationError
    }
}
