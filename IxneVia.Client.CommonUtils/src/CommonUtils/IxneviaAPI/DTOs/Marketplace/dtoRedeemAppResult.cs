/*
 * Holds a redeem outcome: its status, the app's identity, an authorization key and an API result.
 */
namespace IxneVia.Client.CommonUtils.IxneviaAPI.DTOs.Marketplace
{
    public class dtoRedeemAppResult
    {
        public eRedeemResultStatus Status;
        public string AppID;
        public string AuthorizationKey;
        public string AppName;
        public API.eAPIResult Result;
    }
}
