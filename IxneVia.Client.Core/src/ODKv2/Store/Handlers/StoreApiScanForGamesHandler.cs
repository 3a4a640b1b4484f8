/*
 * Starts or joins a game scan for the store page. Run subscribes to progress changes and starts
 * the scan only when GameDetectionProgress is -1. It then answers right away with the current
 * progress. Every invoke is followed by clearing _callback, so handlers that run after Run's own
 * answer find it null and send nothing. The scan's completion callback unsubscribes the progress
 * handler.
 */
using System;
using ODKv2API;
using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.Core.ODKv2.Store.Handlers
{
    public class StoreApiScanForGamesHandler
    {
        #region Members

        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        private JSFunctionDescriptor _callback;

        #endregion


        #region Public methods

        public void Run(JSFunctionDescriptor callback)
        {
            _callback = callback;
            
            LoginSession.Instance.GamesManager.GameDetectionProgressChanged += gamesManager_GameDetectionProgressChanged;
            
            // Any other progress value means the scan is not started again, and the page only
            // receives that value.
            if (LoginSession.Instance.GamesManager.GameDetectionProgress == -1)
            {
                LoginSession.Instance.GamesManager.CheckForInstalledSupportedGamesAsync(checkForInstalledSpprtedGamesCallback);
            }

            s_Logger.LogInfo("Start scanning for games");
            
            _callback?.Invoke(new { status = "success", progress = LoginSession.Instance.GamesManager.GameDetectionProgress });
            // Cleared after the first answer, so the page receives at most this one reply from the
            // progress and completion handlers that run later.
            _callback = null;
        }

        #endregion

        #region Private methods

        private void gamesManager_GameDetectionProgressChanged(object sender, EventArgs e)
        {
            int progress = LoginSession.Instance.GamesManager.GameDetectionProgress;
            _callback?.Invoke(new { status = "success", progress });
            _callback = null;
        }
        
        private void checkForInstalledSpprtedGamesCallback(IAsyncResult i_Result)
        {
            // Unsubscribes first, so no progress handler of this instance runs after the scan has
            // finished.
            LoginSession.Instance.GamesManager.GameDetectionProgressChanged -= gamesManager_GameDetectionProgressChanged;
            _callback?.Invoke(new { status = "success" });
            _callback = null;
            s_Logger.LogInfo("Scanning for games finished.");
        }
        
        #endregion
    }
}
