using System;
using System.IO;
using System.Linq;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL.Managers;
using Microsoft.Win32;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>The installed games scan finds a game that a game store installed.</summary>
    public class GameStoreDetectionTests
    {
        [Fact]
        public void AGameInstalledBySteamIsFoundByTheScan()
        {
            const string steamKey = @"HKEY_CURRENT_USER\SOFTWARE\Valve\Steam";
            object steamPath = Registry.GetValue(steamKey, "SteamPath", null);
            string steam = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string game = Path.Combine(steam, "steamapps", "common", "Far Quest");
            Directory.CreateDirectory(game);
            File.WriteAllText(Path.Combine(steam, "steamapps", "appmanifest_4711.acf"), "\"AppState\"\n{\n\t\"installdir\"\t\t\"Far Quest\"\n}\n");
            File.WriteAllText(Path.Combine(game, "FarQuest.exe"), "");
            Registry.SetValue(steamKey, "SteamPath", steam);
            try
            {
                var manager = new GamesManager();
                manager.SetGameList(new[] { new GameInfo { ID = 7770, GameTitle = "Far Quest", SteamId = 4711, ProcessNames = new[] { "FarQuest.exe" } } });

                Assert.True(manager.DetectGame(777));
                Assert.Equal(Path.Combine(game, "FarQuest.exe"), manager.GetInstalledGamesInfo().Single().ProcessPath);
            }
            finally
            {
                Registry.SetValue(steamKey, "SteamPath", steamPath ?? "");
                Directory.Delete(steam, true);
            }
        }
    }
}
