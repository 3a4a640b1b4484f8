using System;
using IxneVia.Client.BL.Achievements.Rules;
using Newtonsoft.Json;

namespace IxneVia.Client.BL.Achievements
{
    /// <summary>
    /// A rule as a giveaway's settings give it: its type and what it asks for
    /// ("play_game": the game class, 0 for any game, and the minutes to play it).
    /// </summary>
    public class AchievementRuleData
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("game_class_id")]
        public int GameClassId { get; set; }

        [JsonProperty("minutes")]
        public int Minutes { get; set; }

        /// <summary>The rule this data describes; an unknown type throws.</summary>
        public AchievementRuleBase CreateRule()
        {
            switch (Type)
            {
                case "play_game":
                    return new PlayGameRule(GameClassId, Minutes);
                default:
                    throw new NotSupportedException("Unknown achievement rule type: " + Type);
            }
        }
    }
}
