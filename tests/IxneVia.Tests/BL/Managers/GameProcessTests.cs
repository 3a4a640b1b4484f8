using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>A known game's process that starts on this machine is played, and its quit ends the game.</summary>
    [Collection("Session games")]
    public class GameProcessTests
    {
        [Fact]
        public void AKnownGamesProcessThatStartsIsPlayed_AndItsQuitEndsTheGame()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var games = LoginSession.Instance.GamesManager;
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string exe = Path.Combine(folder, "questgame.exe");
            File.Copy("/bin/sleep", exe);
            var game = new GameInfo { ID = 2610, GameTitle = "Quest", ProcessNames = new[] { "questgame.exe" }, InjectionDecision = eGamelistInjectionDecision.Supported };
            var played = new ManualResetEventSlim();
            var ended = new ManualResetEventSlim();
            Action<GameInfo> onPlayed = g => { if (g.ID == game.ID) played.Set(); };
            Action<GameInfo> onEnded = g => { if (g.ID == game.ID) ended.Set(); };
            games.GameIsBeingPlayed += onPlayed;
            games.GameTerminated += onEnded;
            games.SetGameList(new[] { game });
            Process process = null;
            try
            {
                process = Process.Start(exe, "60");
                Assert.True(played.Wait(10000));
                Assert.Equal(2610, games.GetCurrentlyPlayedGame()?.ID);

                process.Kill();
                process.WaitForExit();
                Assert.True(ended.Wait(10000));
                Assert.Null(games.GetCurrentlyPlayedGame());
            }
            finally
            {
                games.GameIsBeingPlayed -= onPlayed;
                games.GameTerminated -= onEnded;
                games.SetGameList(new GameInfo[0]);
                if (process != null && !process.HasExited)
                    process.Kill();
                Directory.Delete(folder, true);
            }
        }
    }
}
