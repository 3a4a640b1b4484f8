using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL.Achievements.Rules;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL.Achievements
{
    /// <summary>
    /// The session's achievements (the apps' giveaways): it hands each tracked achievement's rules
    /// the games started and the time each was played, tells of the rules fulfilled, and of the
    /// apps whose data (their progress) the service stored. Created by LoginSession.
    /// </summary>
    public class AchievementsManager : IAchievementsManager
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        private readonly GamesManager m_GamesManager;
        private readonly Dictionary<string, Achievement> m_Achievements = new Dictionary<string, Achievement>();
        private readonly Dictionary<int, DateTime> m_GameStarts = new Dictionary<int, DateTime>();

        public AchievementsManager(GamesManager i_GamesManager)
        {
            m_GamesManager = i_GamesManager;
        }

        public event EventHandler<AchievementRuleEventArgs> AchievementRuleFulfilled;

        public event Action<string> ExtensionDataStored;

        /// <summary>Sets each rule of the data on the achievement, under its key.</summary>
        public static void DeserializeAchievementRules(Achievement i_Achievement, Dictionary<string, AchievementRuleData> i_Rules)
        {
            if (i_Rules == null)
            {
                return;
            }
            foreach (KeyValuePair<string, AchievementRuleData> rule in i_Rules)
            {
                i_Achievement.SetRule(rule.Key, rule.Value.CreateRule());
            }
        }

        public void Init()
        {
            m_GamesManager.GameExecuted += onGameExecuted;
            m_GamesManager.AnyGameTerminated += onGameTerminated;
        }

        public void AddAchievement(string id, Achievement i_Achievement)
        {
            lock (m_Achievements)
            {
                m_Achievements[id] = i_Achievement;
            }
        }

        /// <summary>Stops tracking the achievement, if it is the one tracked under the id.</summary>
        internal void RemoveAchievement(string i_Id, Achievement i_Achievement)
        {
            lock (m_Achievements)
            {
                if (m_Achievements.TryGetValue(i_Id, out Achievement tracked) && tracked == i_Achievement)
                {
                    m_Achievements.Remove(i_Id);
                }
            }
        }

        public void UpdateAchievementRule(AchievementRuleBase i_Rule)
        {
            if (i_Rule.IsFulfilled)
            {
                s_Logger.LogInfo("achievement rule '{0}' fulfilled", i_Rule.Name);
                AchievementRuleFulfilled?.Invoke(this, new AchievementRuleEventArgs(i_Rule));
            }
        }

        public void ExtensionDataStoredOnServer(string i_UID)
        {
            ExtensionDataStored?.Invoke(i_UID);
        }

        private void onGameExecuted(GameInfo i_Game)
        {
            lock (m_GameStarts)
            {
                m_GameStarts[i_Game.ID] = DateTime.UtcNow;
            }
            forEachRule(rule => rule.OnGameStarted(i_Game));
        }

        private void onGameTerminated(GameInfo i_Game)
        {
            TimeSpan played;
            lock (m_GameStarts)
            {
                if (!m_GameStarts.TryGetValue(i_Game.ID, out DateTime start))
                {
                    return;
                }
                m_GameStarts.Remove(i_Game.ID);
                played = DateTime.UtcNow - start;
            }
            forEachRule(rule => rule.OnGameTerminated(i_Game, played));
        }

        private void forEachRule(Action<AchievementRuleBase> i_Action)
        {
            Achievement[] achievements;
            lock (m_Achievements)
            {
                achievements = m_Achievements.Values.ToArray();
            }
            foreach (AchievementRuleBase rule in achievements.SelectMany(a => a.GetRules()))
            {
                try
                {
                    i_Action(rule);
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx("achievement rule '" + rule.Name + "' failed", ex);
                }
            }
        }

        public void Dispose()
        {
            m_GamesManager.GameExecuted -= onGameExecuted;
            m_GamesManager.AnyGameTerminated -= onGameTerminated;
            lock (m_Achievements)
            {
                m_Achievements.Clear();
            }
        }
    }
}
