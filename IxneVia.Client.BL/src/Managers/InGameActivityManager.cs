using System;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// The activity of the current game session, which the tracking of a played game reads
    /// (LoginSession.InGameActivityManager). It times the session from the game's start; no part
    /// of the client samples the player's input in the game, so there is no live activity data
    /// (such as actions per minute) to hand on.
    /// </summary>
    public class InGameActivityManager
    {
        private DateTime? m_SessionStart;

        public InGameActivityManager(GamesManager i_GamesManager)
        {
            i_GamesManager.GameExecuted += game => m_SessionStart = DateTime.Now;
        }

        /// <summary>
        /// The session's activity data, or null when there is none; inGameTime is the minutes
        /// since the game started.
        /// </summary>
        public object GetSessionInGameActivity(out bool hasLiveActivityData, out double inGameTime)
        {
            inGameTime = m_SessionStart.HasValue ? (DateTime.Now - m_SessionStart.Value).TotalMinutes : 0;
            hasLiveActivityData = false;
            return null;
        }
    }
}
