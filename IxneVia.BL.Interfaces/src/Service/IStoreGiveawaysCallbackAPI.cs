/*
 * Giveaway replies to the store, each as a success or error pair by callbackId.
 */
namespace IxneVia.BL.Interfaces.Service
{
    public interface IStoreGiveawaysCallbackAPI
    {
        void getGiveawayInfoSuccessCallback(long callbackId, string json);
        void getGiveawayInfoErrorCallback(long callbackId, string errorMsg);

        /// <summary>
        /// A successful claim returns structured key data, while the info reply returns raw JSON.
        /// </summary>
        void claimGiveawayKeySuccessCallback(long callbackId, GiveawayKeyData keyData);
        void claimGiveawayKeyErrorCallback(long callbackId, string errorMsg);

        void executeActionSuccessCallback(long callbackId);
        void executeActionErrorCallback(long callbackId, string errorMsg);

        // Events

        void onGiveawayAchieved();
    }
}
