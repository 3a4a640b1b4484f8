namespace IxneVia.BL.Interfaces.Service
{
    /// <summary>
    /// Replies quote the callbackId of the request that asked for them.
    /// </summary>
    public interface IStoreGamesCallbackAPI
    {
        void getMyGamesSuccessCallback(long callbackId, InstalledGameData[] gamesData);
        void getMyGamesErrorCallback(long callbackId, string errorMsg);

        void scanForGamesCompleteCallback(long callbackId);
        void scanForGamesErrorCallback(long callbackId, string errorMsg);
        /// <summary>
        /// One scan may send many progress calls before either the complete or the error callback.
        /// </summary>
        void scanForGamesProgressCallback(long callbackId, double percentage);

        void launchGameCallback(long callbackId);

        /// <summary>
        /// There is no error variant for this call.
        /// </summary>
        void getCurrentlyPlayedGameCallback(long callbackId, InstalledGameData gamesData);

        // Events

        void onGameAddedOrUpdated();

        /// <summary>
        /// onGameStarted/onGameEnded and onGameSplash events are now deprecated.
        /// </summary>
        /// <param name="runningGameData"></param>
        void onRunningGameDataUpdated(RunningGameData runningGameData);

        /// <summary>
        /// Part of StoreNotificationMessage mechanism.
        /// </summary>
        /// <param name="anyScannedGamesDetected">
        /// Should false if no scanned games had not been detected for the first time, and true otherwise.
        /// </param>
        void setScannedGamesDetected(bool anyScannedGamesDetected);
    }
}
