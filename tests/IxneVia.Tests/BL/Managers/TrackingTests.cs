using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>The session's tracking follows the games played: a game session id while one runs, the games in play.</summary>
    [Collection("Session games")]
    public class TrackingTests
    {
        [Fact]
        public void APlayedGameIsTrackedWithItsOwnSession_AndBothEndWithIt()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var tracking = LoginSession.Instance.IxneviaTracking;
            var games = LoginSession.Instance.GamesManager;
            var game = new GameInfo { ID = 6060, GameTitle = "Tracked" };

            games.OnGameStarted(game);
            string session = tracking.CurrentGameSessionId;
            Assert.Matches("^[0-9a-f]{32}$", session);
            Assert.Contains(game, tracking.GetTrackGames());

            games.OnGameStarted(game);
            Assert.NotEqual(session, tracking.CurrentGameSessionId);

            games.OnGameTerminated(game);
            Assert.Null(tracking.CurrentGameSessionId);
            Assert.DoesNotContain(game, tracking.GetTrackGames());
        }
    }
}
