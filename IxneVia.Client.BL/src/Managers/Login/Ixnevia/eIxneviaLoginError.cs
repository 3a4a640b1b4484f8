/*
 * Enumerates Ixnevia sign-in failures, from an unresponsive accounts service through token
 * problems to an existing connection.
 */
namespace IxneVia.Client.BL.Managers.Login.Ixnevia
{
    public enum eIxneviaLoginError
    {
        AccountsServiceUnresponsive,
        InvalidOrMissingParams,
        UserDoesNotExist,
        WrongPassword,
        InvalidToken,
        TokenNotFound,
        InternalServerError,
        AlreadyConnected
    }
}
