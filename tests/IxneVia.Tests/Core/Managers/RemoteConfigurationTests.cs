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
    }
}
