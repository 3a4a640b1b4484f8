using System;
using System.Linq;
using Ixnevia.Extensions;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.ODKv2.AppSettings;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework;

namespace IxneVia.Client.Core.ODKv2.LaunchEvents
{
    /// <summary>
    /// Launches a web app when one of the games its launch event names starts (any game, for an
    /// all-games event), and reports the tracked games that end.
    /// </summary>
    public class LaunchEventGameLaunched : LaunchEventBase
    {
        private readonly LaunchEvent m_Event;
        private readonly ExtensionWebApp m_Extension;
        private readonly LaunchGameEventSettings m_Settings;
        private IGamesManagerService m_GamesManager;

        public LaunchEventGameLaunched(LaunchEvent i_Event, ExtensionWebApp i_Extension)
        {
            m_Event = i_Event;
            m_Extension = i_Extension;
            m_Settings = i_Event?.EventData as LaunchGameEventSettings;
        }

        public override bool IncludeTracking => m_Event?.Tracked == true;
        public override bool IncludeUnsupportedGames => m_Event?.TrackUnSupportedGames == true;

        public override LaunchEventBase Init(bool isNewInstallation = false)
        {
            m_GamesManager = LoginSession.Instance?.GamesManager;
            if (m_GamesManager == null)
                return this;

            m_GamesManager.GameExecuted += OnGameExecuted;
            m_GamesManager.GameTerminated += OnGameTerminated;

            // A game that already runs when the app is installed counts as launched.
            GameInfo running = m_GamesManager.GetCurrentlyPlayedGame();
            if (isNewInstallation && running != null)
                OnGameExecuted(running);
            return this;
        }

        public bool IsTargetGame(GameInfo i_Game)
        {
            if (i_Game == null)
                return false;
            if (m_Event?.Event == eLaunchEventType.AllGamesLaunch || m_Settings?.ShouldLaunchForAllGames == true)
                return true;
            return m_Settings?.GameIDs?.Contains(i_Game.GetGameClassId()) == true;
        }

        private void OnGameExecuted(GameInfo i_Game)
        {
            if (!IsTargetGame(i_Game))
            {
                if (IncludeUnsupportedGames && i_Game != null)
                    InovkeTrackedUnsupportedGameExecuted(i_Game);
                return;
            }

            RunOnGUI.RunGUIAsyncWithError(() =>
            {
                if (m_Extension.IsRunning)
                    return;
                m_Extension.DoLaunch(new LaunchAppParameters { Origin = LaunchAppParameters.OriginCaller.LaunchEvent, Parameter = i_Game.GetGameClassId() }, m_Event, true);
            });
        }

        private void OnGameTerminated(GameInfo i_Game)
        {
            if (IncludeTracking && IsTargetGame(i_Game))
                InovkeTrackedGameTeminated(i_Game);
        }

        public override void Dispose()
        {
            if (m_GamesManager != null)
            {
                m_GamesManager.GameExecuted -= OnGameExecuted;
                m_GamesManager.GameTerminated -= OnGameTerminated;
                m_GamesManager = null;
            }
            base.Dispose();
        }
    }
}
