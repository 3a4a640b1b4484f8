/*
 * Carries the outcome of a token renewal as an ApiStatus whose error codes come from
 * eTokenRenewError.
 */
using IxneVia.Client.CommonUtils.Web;

namespace Ixnevia.Login.Logic {

public enum eTokenRenewError
{
    NetworkError,
    InvalidToken,
    UnknownError,
    InternalError,
    ServerError,
    // Other names the callers use for the same outcomes.
    TokenNotValid = InvalidToken,
    AuthExpire = InvalidToken,
    eTokenRenewError_Relog = InvalidToken,
    eTokenRenewError_Unknown = UnknownError,
    eTokenRenewError_Internal = InternalError
}

public sealed class TokenRenewResult : ApiStatus<eTokenRenewError>
{
    /// <summary>
    /// With no arguments, the result reports success and has no error code.
    /// </summary>
    public TokenRenewResult(bool success = true, eTokenRenewError? errorCode = null)
    {
        Success = success;
        ErrorCode = errorCode;
    }
}

}
