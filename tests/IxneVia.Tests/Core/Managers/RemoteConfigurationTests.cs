using IxneVia.Client.Core.RemoteConfiguration;
using Newtonsoft.Json;
using Xunit;

namespace IxneVia.Tests.Core.Managers
{
    public class RemoteConfigurationTests
    {
        [Fact]
        public void GamesRadarFile_WithoutMinScore_ScoresFromTwo()
        {
            var config = JsonConvert.DeserializeObject<GamesRadarConfig>(
                "{\"launchers\":[\"steam.exe\",\"Origin.exe\"],\"engines\":[\"UnityPlayer.dll\"],\"blackList\":[\"notepad.exe\"]}");

            Assert.Equal(2, config.MinimumScore);
            Assert.Contains("Origin.exe", config.LauncherSet);
            Assert.Equal(new[] { "notepad.exe" }, config.BlackList);
        }

        [Fact]
        public void GamesRadarFile_MinScoreIsRead()
        {
            var config = JsonConvert.DeserializeObject<GamesRadarConfig>("{\"launchers\":[],\"min_score\":3}");

            Assert.Equal(3, config.MinimumScore);
        }

        [Fact]
        public void BrowserRulesFile_IsKeyedByGameId()
        {
            var rules = JsonConvert.DeserializeObject<BrowserRuls>(
                "{\"games\":{\"5426\":{\"rules\":[{\"name\":\"ads\",\"action\":\"hide\",\"steps\":[\"a\",\"b\"]}]}}}");

            var rule = rules.games[5426].rules[0];
            Assert.Equal(BrowserRule.kHideAction, rule.action);
            Assert.Equal(2, rule.steps.Length);
        }
    }
}
