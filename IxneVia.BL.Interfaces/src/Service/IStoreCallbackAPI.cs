/*
 * Joins all per-area store callback interfaces into one, and adds showing, hiding and minimizing
 * the store, game enter and leave events, resource delivery and dock replies.
 */
namespace IxneVia.BL.Interfaces.Service
{
    public interface IStoreCallbackAPI : IStoreFriendsCallbackAPI, IStoreChatCallbackAPI, IStoreAppsCallbackAPI,
                                         IStoreGamesCallbackAPI, IStoreGiveawaysCallbackAPI, IStoreLoginCallbackAPI,
                                         IStoreSkinsCallbackAPI
    {
        void showStore(bool inGame, string origin, string section, string category);
        void hideStore();
        void minimizeStore();

        // Events

        void onInternetConnectionChanged(bool newState);
        void onDockForegroundChanged(bool isInForeground);
        void onStoreEnterGame(RunningGameData runningGameData);
        void onStoreLeaveGame();
        void onIxneviaShutdown();

        /// <summary>
        /// Returns a requested resource as raw bytes together with its MIME type.
        /// </summary>
        void getResourceCallback(long callbackId, byte[] buffer, string mimeType);

        void getDockVisibilityStatusCallback(long callbackId, bool isVisible);
        void getWasDockEverIntroducedCallback(long callbackId, bool wasDockEverIntroduced);
        void showDockWithIntroCallback(long callbackId);
        void getReadyPromotionCallback(long callbackId, PromoMessageData result);

        void onDockVisibilityChanged(bool dockVisibility);
        void onStoreUpdated(string newVersion);

        /// <summary>
        /// The reply paired with the dock's Ping.
        /// </summary>
        void pong();
    }
}
