using System;
using System.Collections.Generic;
using IxneVia.BL.Interfaces.Games;
using Newtonsoft.Json.Linq;

namespace IxneVia.Client.BL.Achievements.Rules
{
    /// <summary>
    /// Play a game (of the given class; any game with class 0) for the given minutes in all; with
    /// no minutes, starting it once is enough. Its progress is the minutes played and whether it
    /// is fulfilled.
    /// </summary>
    public class PlayGameRule : AchievementRuleBase
    {
        private readonly int m_GameClassId;
        private readonly int m_Minutes;
        private double m_PlayedMinutes;

        public PlayGameRule(int i_GameClassId, int i_Minutes)
        {
            m_GameClassId = i_GameClassId;
            m_Minutes = i_Minutes;
        }

        public override void LoadData(object i_Data)
        {
            JToken data = i_Data == null ? null : JToken.FromObject(i_Data);
            m_PlayedMinutes = data?["minutes"]?.Value<double>() ?? 0;
            IsFulfilled = data?["fulfilled"]?.Value<bool>() ?? false;
        }

        public override object GetData()
        {
            return new Dictionary<string, object> { { "minutes", m_PlayedMinutes }, { "fulfilled", IsFulfilled } };
        }

        internal override void OnGameStarted(GameInfo i_Game)
        {
            if (m_Minutes == 0 && !IsFulfilled && counts(i_Game))
            {
                IsFulfilled = true;
                OnChanged();
            }
        }

        internal override void OnGameTerminated(GameInfo i_Game, TimeSpan i_PlayTime)
        {
            if (IsFulfilled || !counts(i_Game))
            {
                return;
            }
            m_PlayedMinutes += i_PlayTime.TotalMinutes;
            IsFulfilled = m_PlayedMinutes >= m_Minutes;
            OnChanged();
        }

        private bool counts(GameInfo i_Game)
        {
            return m_GameClassId == 0 || i_Game.GetGameClassId() == m_GameClassId;
        }
    }
}
