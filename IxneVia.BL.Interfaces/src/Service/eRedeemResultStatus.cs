/*
 * Code redeem outcomes; RedeemedSuccefully is 0 and the default.
 */
namespace IxneVia.BL.Interfaces.Service
{
    public enum eRedeemResultStatus
    {
        RedeemedSuccefully,
        MaximumRedeemesExceeded,
        WrongRedeemCode,
        RedeemedByOtherUser,
        GeneralError
    }
}
