using System.Collections.Generic;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.OverlayAdapters;
using Xunit;

namespace IxneVia.Tests.Core.Managers
{
    // The games radar hears of every process the engine reports, with the usage a handler
    // claimed for it, or None when no handler did (the ones it scores).
    public class GamesRadarFeedTests
    {
        private sealed class Radar : IProcessRadar
        {
            public readonly List<string> Heard = new List<string>();

            public void OnProcessDetected(OWProcessInfo info, eProcessUsageValue usage)
            {
                Heard.Add(info.Name + ":" + usage);
            }
        }

        [Fact]
        public void StartedProcesses_ReachTheRadar_WithTheirClaimedUsage()
        {
            var overlay = new OverlayService(new OWServerCLIWrapper.OWServerCLIWrapper());
            var watcher = new ProcessWatcher(overlay);
            var radar = new Radar();
            watcher.ProcessRadar = radar;
            watcher.DecideUnknownProcess += p => p.Name == "known.exe" ? eProcessUsageValue.Track : eProcessUsageValue.NoUsage;

            overlay.OnProcessStateChanged(new OWProcessInfo { Name = "known.exe" }, eProcessStateValue.Entered);
            overlay.OnProcessStateChanged(new OWProcessInfo { Name = "new-game.exe" }, eProcessStateValue.Entered);
            overlay.OnProcessStateChanged(new OWProcessInfo { Name = "new-game.exe" }, eProcessStateValue.Quit);

            Assert.Equal(new[] { "known.exe:Track", "new-game.exe:None" }, radar.Heard);
        }
    }
}
