namespace IxneVia.Client.CommonUtils.IxneviaAPI.DTOs.Marketplace
{
    /// <summary>
    /// Outcome of trying to redeem an app with a code.
    /// </summary>
    public enum eRedeemResultStatus
    {
        RedeemedSuccefully,
        MaximumRedeemesExceeded,
        WrongRedeemCode,
        RedeemedByOtherUser,
        GeneralError
    }
}
