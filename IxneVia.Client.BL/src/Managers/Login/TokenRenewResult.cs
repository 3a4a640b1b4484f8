/*
 * Token renewal outcome that defaults to success with no error code; pass false and an
 * eTokenRenewError to report a failure.
 */
using IxneVia.Client.CommonUtils.Web;

namespace IxneVia.Client.BL.Managers.Login
{
    public sealed class TokenRenewResult : ApiStatus<eTokenRenewError>
    {
        public TokenRenewResult(bool success = true, eTokenRenewError? errorCode = null)
        {
            Success = success;
            ErrorCode = errorCode;
        }
    }
}
