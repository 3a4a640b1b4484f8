using System.Collections.Generic;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL.Managers.Games;
using IxneVia.Client.CommonUtils.SharedFramework;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>Which game a starting process is, and whether the overlay goes into it.</summary>
    public class GameInjectionScoringTests
    {
        private static readonly TimingManager s_Clock = new TimingManager();

        private static eInjectionDecision Score(BOCDictionary<GameInfo> i_Games, string i_Process, out GameInfo o_Game)
        {
            var process = new IxneVia.BL.Interfaces.Games.ProcessNotificationInfo(i_Process, 4242, "/games/quest", "", s_Clock.CurrentTime);
            return GameInjectionScoringHelper.GetProcessScore(i_Games, new Dictionary<GameInfo, int>(), process, s_Clock.CurrentTime, out o_Game);
        }

        [Fact]
        public void AStartingProcessIsMatchedToItsGameByName()
        {
            var games = new BOCDictionary<GameInfo>
            {
                new GameInfo { ID = 1230, GameTitle = "Quest", ProcessNames = new[] { "quest.exe" }, InjectionDecision = eGamelistInjectionDecision.Supported },
                new GameInfo { ID = 7770, GameTitle = "Racer", ProcessNames = new[] { "racer.exe" }, InjectionDecision = eGamelistInjectionDecision.Supported },
            };

            Assert.Equal(eInjectionDecision.Inject, Score(games, "Quest.exe", out GameInfo game));
            Assert.Equal(1230, game.ID);

            Assert.Equal(eInjectionDecision.NonInjectable, Score(games, "editor.exe", out game));
            Assert.Null(game);
        }

        [Fact]
        public void TwoGamesOfEqualScoreButOtherSettingsAreNotInjected()
        {
            var games = new BOCDictionary<GameInfo>
            {
                new GameInfo { ID = 1230, GameTitle = "Quest", ProcessNames = new[] { "quest.exe" }, InjectionDecision = eGamelistInjectionDecision.Supported },
                new GameInfo { ID = 1240, GameTitle = "Quest Classic", ProcessNames = new[] { "quest.exe" }, InjectionDecision = eGamelistInjectionDecision.Supported, RunElevated = true },
            };

            Assert.Equal(eInjectionDecision.NonInjectable, Score(games, "quest.exe", out GameInfo game));
            Assert.Null(game);
        }
    }
}
