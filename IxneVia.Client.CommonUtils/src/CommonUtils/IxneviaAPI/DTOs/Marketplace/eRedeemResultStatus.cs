/*
 * Lists the outcomes of redeeming a code, then gives several of them extra names.
 */
namespace IxneVia.Client.CommonUtils.IxneviaAPI.DTOs.Marketplace
{
    public enum eRedeemResultStatus
    {
        RedeemedSuccefully,
        MaximumRedeemesExceeded,
        WrongRedeemCode,
        RedeemedByOtherUser,
        GeneralError,
        /// <summary>The code names an app the client does not know.</summary>
        CodeNotFound,

        /// <summary>
        /// Each alias shares its target's numeric value, so converting that value to a string may
        /// give either name, and one switch cannot use both as case labels.
        /// </summary>
        SUCCESS = RedeemedSuccefully,
        Valid = RedeemedSuccefully,
        EverythingIsOK = RedeemedSuccefully,
        MaxUseExceeded = MaximumRedeemesExceeded,
        InvalidCode = WrongRedeemCode,
        AlreadyRedeemed = RedeemedByOtherUser
    }
}
