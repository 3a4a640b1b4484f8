using System;
using System.IO;
using System.Linq;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL;
using Microsoft.Win32;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>The installed-games scan finds a game in the folder one of its launcher registry keys names.</summary>
    public class LauncherKeyDetectionTests
    {
        [Fact]
        public void AGameIsFoundThroughALauncherKeyOfItsList()
        {
            const int classId = 876542;
            Assert.True(LoginSession.Instance.Initialize());
            var games = LoginSession.Instance.GamesManager;
            string valueName = "keyedgame" + Guid.NewGuid().ToString("N");
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "keyed.exe"), "");
            // A value at the root of the user's hive: Mono's registry takes no deeper key split as a path.
            Registry.CurrentUser.SetValue(valueName, folder);
            games.SetGameList(new[] { new GameInfo { ID = classId * 10, GameTitle = "Keyed Quest", ProcessNames = new[] { "keyed.exe" },
                LauncherDirectoryRegistryKeys = new[] { @"HKEY_CURRENT_USER\" + valueName } } });
            try
            {
                Assert.True(games.DetectGame(classId));
                Assert.Equal(Path.Combine(folder, "keyed.exe"), games.GetInstalledGamesInfo().Single(g => g.GameInfoClassID == classId).ProcessPath);
            }
            finally
            {
                games.Settings.RemoveGame(classId);
                Registry.CurrentUser.DeleteValue(valueName);
                Directory.Delete(folder, true);
            }
        }
    }
}
