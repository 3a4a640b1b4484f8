/*
 * Enumerates social sign-in failures: accounts service, pub-sub setup, browser launch, and
 * repeated or existing connections.
 */
namespace IxneVia.Client.BL.Managers.Login.Social
{
    public enum eSocialLoginError
    {
        AccountsServiceUnresponsive,
        FailedToGetPubSubToken,
        PubSubConnectionFailure,
        FailedToOpenBrowser,
        AlreadyTryingToConnect,
        AlreadyConnected,
        InvalidSocicalNewtork
    }
}
