/*
 * Declares the service's process states and its disconnect reasons; in each enum Unknown is the
 * zero default.
 */
namespace IxneVia.Client.BL.PurplizerAdapters
{
    public enum ePurplizerServiceProceeState { Unknown, Running, NotRunning, NotFound }
    
    public enum eDisconnectError
    {
        Unknown,
        NetworkError,
        InvalidUsername,
        AuthenticationFailed,
        EncryptionError,
        LoggedInOnOtherMachine
    }
}
