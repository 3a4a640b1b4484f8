/*
 * Runs a scan for installed supported games and reports to a single JavaScript callback in three
 * stages: "started", "in progress" with a percentage, and "complete". The callback is kept alive
 * from Run until the completion callback releases it. Run subscribes to progress changes before it
 * decides whether to start a detection, and the completion callback removes that subscription.
 */
using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils.Logging;
using Ixnevia.ODK.Common;
using ODKv2API;
using System;

namespace IxneVia.Client.Core.ODKv2
{
    public class ScanForGamesHandler
    {
        private JSFunctionDescriptor m_callback;
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        public void Run(JSFunctionDescriptor callback)
        {
            this.m_callback = callback;

            LoginSession.Instance.GamesManager.GameDetectionProgressChanged += new EventHandler(this.gamesManager_GameDetectionProgressChanged);
            s_Logger.LogInfo("Start scanning for games");
            if (this.m_callback != null)
            {
                // KeepAlive lets the same callback be invoked repeatedly for progress updates
                // until completion turns it off.
                this.m_callback.KeepAlive = true;
                this.m_callback.Invoke(new object[]
                {
                    new
                    {
                        status = "started"
                    }
                });
            }
            // A new detection starts only when the progress is -1; any other value leaves an
            // existing detection to report through the subscribed handler.
            if (LoginSession.Instance.GamesManager.GameDetectionProgress == -1)
            {
                LoginSession.Instance.GamesManager.CheckForInstalledSupportedGamesAsync(new AsyncCallback(this.checkForInstalledSpprtedGamesCallback));
            }
        }

        private void gamesManager_GameDetectionProgressChanged(object sender, EventArgs e)
        {
            int gameDetectionProgress = LoginSession.Instance.GamesManager.GameDetectionProgress;
            if (this.m_callback != null)
            {
                this.m_callback.Invoke(new object[]
                {
                    new
                    {
                        status = "in progress",
                        progress = ((gameDetectionProgress == -1) ? 100 : gameDetectionProgress)
                    }
                });
            }
        }

        private void checkForInstalledSpprtedGamesCallback(IAsyncResult i_Result)
        {
            // A newly created delegate removes the earlier subscription because delegates with the
            // same target and method compare equal.
            LoginSession.Instance.GamesManager.GameDetectionProgressChanged -= new EventHandler(this.gamesManager_GameDetectionProgressChanged);
            s_Logger.LogInfo("Scanning for games finished.");
            if (this.m_callback != null)
            {
                this.m_callback.KeepAlive = false;
                this.m_callback.Invoke(new object[]
                {
                    new
                    {
                        status = "complete"
                    }
                });
            }
        }
    }
}
