using System.Collections.Generic;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.OverlayAdapters;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    public class ResolutionManagerTests
    {
        [Fact]
        public void EffectiveResolutionIsTheGamesOnlyWhileItIsInTheForeground()
        {
            var manager = new ResolutionManager();
            var changes = new List<string>();
            manager.EffectiveResolutionChanged += (s, e) => changes.Add(e.Width + "x" + e.Height);

            manager.NotifyDesktopResolutionChanged(1920, 1080);
            manager.NotifyGameResolutionChanged(new ResolutionChangeEventArgs { GameLogicalWidth = 1280, GameLogicalHeight = 720, Width = 1600, Height = 900 });
            Assert.Equal("1920x1080", manager.EffectiveResoltuionString);

            manager.NotifyForegroundChange(true);
            manager.NotifyForegroundChange(true);
            Assert.Equal("1280x720", manager.EffectiveResoltuionString);
            Assert.Equal(1600u, manager.GameWidth);

            manager.GameTerminated();
            Assert.Equal("1920x1080", manager.EffectiveResoltuionString);
            Assert.Equal(0u, manager.GameLogicalWidth);

            Assert.Equal(new[] { "1920x1080", "1280x720", "1920x1080" }, changes);
        }
    }
}
