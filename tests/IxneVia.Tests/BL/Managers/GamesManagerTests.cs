using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL.Managers;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    public class GamesManagerTests
    {
        private static GamesManager CreateWithGames()
        {
            var manager = new GamesManager();
            manager.SetGameList(new[]
            {
                new GameInfo { ID = 1230, GameTitle = "Quest", GameGenres = "rpg, action", LauncherGameClassId = 456, ProcessNames = new[] { "quest.exe" } },
                new GameInfo { ID = 1231, GameTitle = "Quest (64 bit)", ProcessNames = new[] { "quest64.exe" } },
                new GameInfo { ID = 4560, GameTitle = "Store", Type = eProcessType.Launcher },
            });
            return manager;
        }

        [Fact]
        public void GameListIsLookedUpByIdClassAndLauncher()
        {
            GamesManager manager = CreateWithGames();

            Assert.Equal(new[] { 1230, 1231 }, manager.GetGameInfosClassID(123).Select(g => g.ID));
            Assert.Equal(1230, manager.GetFirstGameInfoByClassId(123).ID);
            Assert.Equal("Quest (64 bit)", manager.GetGameInfoByID(1231).GameTitle);
            Assert.Equal(new[] { 4560 }, manager.GetGameLaunchersByClassId(123).Select(g => g.ID));
            Assert.Null(manager.GetFirstGameInfoByClassId(999));
        }

        [Fact]
        public void PlayingAGameRaisesItsEventsAndCountsItsGenres()
        {
            GamesManager manager = CreateWithGames();
            GameInfo game = manager.GetGameInfoByID(1230);
            var raised = new List<string>();
            manager.GameExecuted += g => raised.Add("executed " + g.ID);
            manager.GameTerminated += g => raised.Add("terminated " + g.ID);

            manager.OnGameStarted(game);
            Assert.Same(game, manager.GetCurrentlyPlayedGame());
            manager.OnGameTerminated(game);

            Assert.Null(manager.GetCurrentlyPlayedGame());
            Assert.Equal("Quest", manager.GetMostRecentlyPlayedGameTitleBySettings());
            Assert.Equal(new[] { "executed 1230", "terminated 1230" }, raised);
            Assert.Equal(new[] { "action", "rpg" }, manager.GetGameGenresCounts().Keys.OrderBy(k => k));
        }

        [Fact]
        public void ManuallyAddedGameIsFoundBelowTheChosenFolder()
        {
            GamesManager manager = CreateWithGames();
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "bin"));
            File.WriteAllText(Path.Combine(folder, "bin", "quest64.exe"), "");
            int added = 0;
            manager.InstalledGameAddedOrUpdated += (s, e) => added++;
            try
            {
                GameInfo found = manager.TryToManuallyAddGame(folder, 123);

                Assert.Equal(1231, found.ID);
                Assert.Equal(1, added);
                var installed = manager.GetInstalledGamesInfo().Single();
                Assert.True(installed.ManuallyAdded);
                Assert.Equal(Path.Combine(folder, "bin", "quest64.exe"), installed.ProcessPath);
                Assert.Null(manager.TryToManuallyAddGame(Path.Combine(folder, "bin"), 456));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void LaunchRefusesUnknownAndUninstalledGames()
        {
            GamesManager manager = CreateWithGames();

            Assert.Equal(GamesManager.GameLaunchResult.GameNotFound, manager.LaunchGame(999));
            Assert.Equal(GamesManager.GameLaunchResult.GameNotInstalled, manager.LaunchGame(123));
        }

        [Fact]
        public void ScanReportsProgressAndEndsIdle()
        {
            GamesManager manager = CreateWithGames();
            var progress = new List<int>();
            manager.GameDetectionProgressChanged += (s, e) => progress.Add(manager.GameDetectionProgress);

            manager.DetectInstalledGames();

            Assert.Equal(new[] { 33, 66, 100, -1 }, progress);
        }
    }
}
