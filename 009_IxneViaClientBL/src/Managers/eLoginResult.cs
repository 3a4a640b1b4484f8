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
        GeneralError
    }
}
