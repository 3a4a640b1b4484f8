namespace IxneVia.BL.Interfaces.Service
{
    /// <summary>
    /// This is the full set of calls into the store, gathering every dock feature interface;
    /// replies come through IStoreCallbackAPI.
    /// </summary>
    public interface IDockStoreAPI : IDockFriendsAPI, IDockChatAPI, IDockAppsAPI, IDockGamesAPI, IDockGiveawaysAPI, IDockLoginAPI, IDockSkinsAPI
    {
        void Initialize();

        void showDock();
        void hideDock();

        void getDockVisibilityStatus(long callbackId);
        void getWasDockEverIntroduced(long callbackId);
        /// <summary>
        /// The location is given in integer screen coordinates.
        /// </summary>
        void showDockWithIntro(int locationX, int locationY, long callbackId);

        void handleUrl(string url);

        void getReadyPromotion(long callbackId);

        /// <summary>
        /// isMinimized is passed on its own, apart from isVisible.
        /// </summary>
        void WindowVisibilityChanged(bool isVisible, bool isMinimized);

        /// <summary>
        /// Called when the render process crashes, so the store can recover.
        /// </summary>
        void HandleRenderProcessCrash();

        // Notifies Store that the current promotion was reacted by the user.
        // Argument reaction should be false only if user denied the offer, and true in all other cases.
        void NotifyPromotionReaction(bool reaction);

        // Notifies Store that the promotion content is ready to be visible.
        void NotifyPromotionContentReady();

        // Notifies Store that the initial state is set and it should restore its state.
        void NotifyStoreIsReady();

        // Notifies the Store that it can shutdown Ixnevia.
        // alsoCloseStore is only used for Gog Store, and not for Ixnevia Store.
        void ShutDownIxnevia(bool alsoCloseStore);

        /// <summary>
        /// IPC Ping
        /// </summary>
        void Ping();
    }
}
