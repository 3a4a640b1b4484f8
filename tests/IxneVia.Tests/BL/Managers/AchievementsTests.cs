using System.Collections.Generic;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Achievements;
using IxneVia.Client.BL.ODKAdapters;
using Newtonsoft.Json;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>A giveaway's achievement: its rules follow the games the session sees played, and their progress is saved and read back.</summary>
    [Collection("Session games")]
    public class AchievementsTests
    {
        [Fact]
        public void AGiveawayRuleIsFulfilledByPlayingItsGameAndKeepsItsProgress()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var settings = JsonConvert.DeserializeObject<GiveawaySettings>(
                "{\"rules\":{\"launch\":{\"type\":\"play_game\",\"game_class_id\":777},\"hour\":{\"type\":\"play_game\",\"game_class_id\":777,\"minutes\":60}}}");
            var achievement = new Achievement("giveaway-app");
            AchievementsManager.DeserializeAchievementRules(achievement, settings.Rules);
            var fulfilled = new List<string>();
            int saves = 0;
            achievement.RuleFulfilled += (s, e) => fulfilled.Add(e.Rule.Name);
            achievement.SaveToServerRequested += (s, e) => saves++;
            achievement.Init();
            try
            {
                var games = LoginSession.Instance.GamesManager;
                games.OnGameStarted(new GameInfo { ID = 1110, GameTitle = "Other" });
                games.OnGameStarted(new GameInfo { ID = 7770, GameTitle = "Giveaway game" });
                games.OnGameTerminated(new GameInfo { ID = 7770, GameTitle = "Giveaway game" });
            }
            finally
            {
                achievement.Dispose();
            }

            Assert.Equal(new[] { "launch" }, fulfilled);
            Assert.Equal(2, saves);
            Assert.False(achievement.GetRule("hour").IsFulfilled);

            var reloaded = new Achievement("giveaway-app");
            AchievementsManager.DeserializeAchievementRules(reloaded, settings.Rules);
            reloaded.GetRule("launch").LoadData(JsonConvert.DeserializeObject(JsonConvert.SerializeObject(achievement.GetRule("launch").GetData())));
            reloaded.GetRule("hour").LoadData(null);
            Assert.True(reloaded.GetRule("launch").IsFulfilled);
            Assert.False(reloaded.GetRule("hour").IsFulfilled);
        }
    }
}
