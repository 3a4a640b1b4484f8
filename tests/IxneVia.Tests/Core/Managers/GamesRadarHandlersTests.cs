using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Managers.GamesRadar.Handlers;
using IxneVia.Client.Core.RemoteConfiguration;
using Newtonsoft.Json;
using Xunit;

namespace IxneVia.Tests.Core.Managers
{
    // The games radar's scoring of an unknown process, against the remote radar configuration.
    public class GamesRadarHandlersTests
    {
        [Fact]
        public void Modules_Engines_AndCheatEngines_EachScoreOnce()
        {
            var config = JsonConvert.DeserializeObject<GamesRadarConfig>(
                "{\"engines\":[\"unity*player\",\"cryengine\"],\"cheatengines\":[\"speedhack\"]}");
            ILogger logger = LogHelper.GetLogger();
            var unity = new OWProcessInfo { ID = 7, Name = @"C:\Games\Jump", FileName = "Jump-Win64-Shipping.exe", Modules = "kernel32.dll;UnityPlayer.dll;d3d11.dll" };
            var tool = new OWProcessInfo { ID = 8, Name = @"C:\Tools", FileName = "tool.exe", Modules = "kernel32.dll;unity.dll" };

            Assert.Equal(1, new KnownMoudlesHandler().ScoreProcess(unity, config, logger));
            Assert.Equal(0, new KnownMoudlesHandler().ScoreProcess(tool, config, logger));
            Assert.Equal(1, new GameEngineHandler().ScoreProcess(unity, config, logger));
            Assert.Equal(0, new GameEngineHandler().ScoreProcess(tool, config, logger));
            Assert.Equal(0, new CheatenginsHandler().ScoreProcess(unity, config, logger));
            Assert.Equal(1, new CheatenginsHandler().ScoreProcess(new OWProcessInfo { FileName = "x.exe", Name = "x", Modules = "SpeedHack64.dll" }, config, logger));
        }
    }
}
