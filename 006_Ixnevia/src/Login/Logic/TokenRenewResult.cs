using IxneVia.Client.CommonUtils.Web;

namespace Ixnevia.Login.Logic {

public enum eTokenRenewError
{
    NetworkError,
    InvalidToken,
    UnknownError
}

/// <summary>
/// Outcome of a renewal; a failure carries one of the eTokenRenewError codes.
/// </summary>
public sealed class TokenRenewResult : ApiStatus<eTokenRenewError>
{
    public TokenRenewResult(bool success = true, eTokenRenewError? errorCode = null)
    {
        Success = success;
        ErrorCode = errorCode;
    }
}

}
