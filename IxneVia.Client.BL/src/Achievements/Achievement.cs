using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.Client.BL.Achievements.Rules;

namespace IxneVia.Client.BL.Achievements
{
    /// <summary>The rule that was fulfilled.</summary>
    public class AchievementRuleEventArgs : EventArgs
    {
        public AchievementRuleEventArgs(AchievementRuleBase i_Rule)
        {
            Rule = i_Rule;
        }

        public AchievementRuleBase Rule { get; private set; }
    }

    /// <summary>
    /// An app's achievement (a giveaway): its rules by key. Once Init has registered it with the
    /// session's achievements manager, the rules follow the games played; each move of a rule
    /// asks its owner to save the progress (SaveToServerRequested), and a rule that is fulfilled
    /// raises RuleFulfilled.
    /// </summary>
    public class Achievement : IDisposable
    {
        private readonly Dictionary<string, AchievementRuleBase> m_Rules = new Dictionary<string, AchievementRuleBase>();

        public Achievement(string i_UID)
        {
            UID = i_UID;
        }

        public string UID { get; private set; }

        public event EventHandler SaveToServerRequested;

        public event EventHandler<AchievementRuleEventArgs> RuleFulfilled;

        /// <summary>Sets the rule under the key, replacing (and disposing) the one there.</summary>
        public void SetRule(string i_Name, AchievementRuleBase i_Rule)
        {
            lock (m_Rules)
            {
                if (m_Rules.TryGetValue(i_Name, out AchievementRuleBase old))
                {
                    old.Dispose();
                }
                i_Rule.Name = i_Name;
                i_Rule.Changed += rule_Changed;
                m_Rules[i_Name] = i_Rule;
            }
        }

        /// <summary>The rule under the key; null when the achievement has none.</summary>
        public AchievementRuleBase GetRule(string i_Name)
        {
            lock (m_Rules)
            {
                m_Rules.TryGetValue(i_Name, out AchievementRuleBase rule);
                return rule;
            }
        }

        public Dictionary<string, AchievementRuleBase> GetRulesDictionary()
        {
            lock (m_Rules)
            {
                return new Dictionary<string, AchievementRuleBase>(m_Rules);
            }
        }

        public AchievementRuleBase[] GetRules()
        {
            lock (m_Rules)
            {
                return m_Rules.Values.ToArray();
            }
        }

        /// <summary>Starts tracking: the session's achievements manager hands the rules the games played.</summary>
        public void Init()
        {
            LoginSession.Instance.AchievementsManager?.AddAchievement(UID, this);
        }

        private void rule_Changed(object sender, EventArgs e)
        {
            AchievementRuleBase rule = (AchievementRuleBase)sender;
            LoginSession.Instance.AchievementsManager?.UpdateAchievementRule(rule);
            SaveToServerRequested?.Invoke(this, EventArgs.Empty);
            if (rule.IsFulfilled)
            {
                RuleFulfilled?.Invoke(this, new AchievementRuleEventArgs(rule));
            }
        }

        public void Dispose()
        {
            (LoginSession.Instance.AchievementsManager as AchievementsManager)?.RemoveAchievement(UID, this);
            foreach (AchievementRuleBase rule in GetRules())
            {
                rule.Dispose();
            }
        }
    }
}
