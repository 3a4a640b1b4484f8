/*
 * Bridges game-related calls from a hosted web page to the client. Listing and scanning are handed
 * to a new handler object on each call, while cancel, launch, currently-played and manual-add
 * calls go straight to the session's games manager or the application singletons. Results return
 * to the page through the supplied JavaScript callback. The scannedGamesDetected flag is pushed to
 * the page through SetProperty whenever it is assigned.
 */
using IxneVia.BL.Interfaces.Service.Store;
using IxneVia.Client.BL;
using IxneVia.Client.Core.Data;
using IxneVia.Client.Core.ODKv2.Store.Handlers;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using ODKv2API;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.ODKv2.Store
{
    class IxneviaStoreGamesApi : ODKv2APILocalHelper, IStoreGamesApi
    {
        #region Members
        private bool m_scannedGamesDetected;
        #endregion

        #region Constructors

        public IxneviaStoreGamesApi(IWebBrowser i_BrowserView, IExtension extension, ODKv2APILocalHelper parent)
            : base(i_BrowserView, extension, parent)
        {
        }

        #endregion

        #region Override

        protected override string Name
        {
            get
            {
                return "games";
            }
        }

        #endregion

        #region Public Methods

        public void getMyGames(JSFunctionDescriptor callback)
        {
            // A new handler is built on every call, so no state carries over between requests. The
            // callback is passed on to the handler and is not invoked here.
            StoreApiGetInstalledGamesHandler handler = new StoreApiGetInstalledGamesHandler();
            handler.Run(callback);
        }

        public void scanForGames(JSFunctionDescriptor callback)
        {
            var handler = new StoreApiScanForGamesHandler();
            handler.Run(callback);
        }

        public void cancelScanForGames()
        {
            // A progress value of -1 skips the cancel, so calling this while the manager reports
            // -1 does nothing.
            if (LoginSession.Instance.GamesManager.GameDetectionProgress != -1)
                LoginSession.Instance.GamesManager.CancelGameDetectionProcess();
        }

        public void launchGame(int gameClassID, JSFunctionDescriptor callback)
        {
            ApplicationDataManager.Instance.ApplicationModel.GameShortcutsManager.LaunchGame(gameClassID, null);
            // Success is reported as soon as LaunchGame returns, and no launch result is checked.
            callback.Invoke(new { status = "success" });
        }

        public void getCurrentlyPlayedGame(JSFunctionDescriptor callback)
        {
            var gameInfo = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame();
            // This stays null when nothing is being played, and the callback still gets status
            // "success" with game set to null.
            InstalledGameData game = null;

            if (gameInfo != null)
            {
                game = new InstalledGameData
                {
                    GameId = gameInfo.GetGameClassId(),
                    GameName = gameInfo.GameTitle,
                    GameGenres = gameInfo.GameGenres,
                    IsCurrentlyPlayedByLoggedInUser = true,
                    LastPlayed = LoginSession.Instance.IxneviaService.ServerNowDateTime,
                    TotalTimeInSeconds = -1
                };
            }
            callback.Invoke(new { status = "success", game = game });
        }

        public void manuallyAddGame()
        {
            // The view model is reset first so that the add-game window opens without input left
            // from an earlier use.
            ApplicationDataManager.Instance.ApplicationModel.ViewModelsManager.ManualGameDetectionVM.ResetToInitialState();
            WindowsManager.Instance.OpenWindow<Windows.WindowAddGame>(true);
        }

        public bool scannedGamesDetected
        {
            get { return m_scannedGamesDetected; }
            set
            {
                // Every assignment is stored and pushed to the page under the same property name,
                // even when the value is unchanged.
                m_scannedGamesDetected = value;
                SetProperty("scannedGamesDetected", value);
            }
        }
        public event System.EventHandler onGameAddedOrUpdated;
        public event System.EventHandler onRunningGameDataUpdated;
        #endregion
    }
}
