using System;
using System.IO;
using IxneVia.Client.CommonUtils.WareDetection;
using Xunit;

namespace IxneVia.Tests.CommonUtils
{
    public class WareDetectionTests
    {
        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ixnevia-ware-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void AStoreGameIsFoundByItsStoreIdAndItsExecutableReturned()
        {
            string epic = NewFolder();
            string gameFolder = Directory.CreateDirectory(Path.Combine(epic, "Game", "bin")).Parent.FullName;
            File.WriteAllText(Path.Combine(gameFolder, "bin", "run.exe"), "");
            File.WriteAllText(Path.Combine(epic, "a.item"), "{\"CatalogItemId\":\"cat1\",\"InstallLocation\":" + Newtonsoft.Json.JsonConvert.ToString(gameFolder) + ",\"LaunchExecutable\":\"bin/run.exe\"}");
            var epicFinder = new EpicGameHintDiscoverer(Path.Combine(epic, "none.dat"), epic);
            Assert.True(epicFinder.Find(new Game { Id = 1 }, new GameDetectionHint { HintKey = "cat1", HintType = GameDetectionHintType.EpicId }, "Game", out string epicPath));
            Assert.Equal(Path.Combine(gameFolder, "bin/run.exe"), epicPath);
            Assert.False(epicFinder.Find(new Game(), new GameDetectionHint { HintKey = "other" }, "Game", out epicPath));

            // Steam: the second library holds the game; of two executables, the one named like the title.
            string steam = NewFolder();
            string library = NewFolder();
            Directory.CreateDirectory(Path.Combine(steam, "steamapps"));
            File.WriteAllText(Path.Combine(steam, "steamapps", "libraryfolders.vdf"), "\"libraryfolders\"\n{\n\t\"1\"\n\t{\n\t\t\"path\"\t\t\"" + library.Replace("\\", "\\\\") + "\"\n\t}\n}\n");
            string common = Directory.CreateDirectory(Path.Combine(library, "steamapps", "common", "Team Game")).FullName;
            File.WriteAllText(Path.Combine(library, "steamapps", "appmanifest_440.acf"), "\"AppState\"\n{\n\t\"appid\"\t\t\"440\"\n\t\"installdir\"\t\t\"Team Game\"\n}\n");
            File.WriteAllText(Path.Combine(common, "launcher.exe"), "");
            File.WriteAllText(Path.Combine(common, "teamgame.exe"), "");
            var steamFinder = new SteamGameHintDiscoverer(steam);
            Assert.True(steamFinder.Find(new Game(), new GameDetectionHint { HintKey = "440", HintType = GameDetectionHintType.SteamId }, "Team Game", out string steamPath));
            Assert.Equal(Path.Combine(common, "teamgame.exe"), steamPath);
            Assert.False(steamFinder.Find(new Game(), new GameDetectionHint { HintKey = "440" }, "Something Else", out steamPath));
        }
    }
}
