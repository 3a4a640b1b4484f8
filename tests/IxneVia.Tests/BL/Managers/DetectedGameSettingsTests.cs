using System;
using System.IO;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.Client.BL;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>A game the user adds from its folder is a detected game in the games settings.</summary>
    public class DetectedGameSettingsTests
    {
        [Fact]
        public void AManuallyAddedGameIsStoredAsDetected()
        {
            const int classId = 876543;
            Assert.True(LoginSession.Instance.Initialize());
            var games = LoginSession.Instance.GamesManager;
            games.SetGameList(new[] { new GameInfo { ID = classId * 10, GameTitle = "Quest", ProcessNames = new[] { "quest.exe" }, Type = eProcessType.GameProcess, InjectionDecision = eGamelistInjectionDecision.Injectable } });
            games.Settings.RemoveGame(classId);
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "quest.exe"), "");
            try
            {
                Assert.NotNull(games.TryToManuallyAddGame(folder, classId));

                GameSettings stored = games.Settings.GetGame(classId);
                Assert.True(stored.meta.WasGameDetected);
                Assert.True(stored.meta.ManuallyAdded);
                Assert.Equal(Path.Combine(folder, "quest.exe"), stored.meta.ProcessPath);
            }
            finally
            {
                games.Settings.RemoveGame(classId);
                Directory.Delete(folder, true);
            }
        }
    }
}
