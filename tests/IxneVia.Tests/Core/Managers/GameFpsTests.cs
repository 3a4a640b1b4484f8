using IxneVia.Client.BL.OverlayAdapters;
using Xunit;

namespace IxneVia.Tests.Core.Managers
{
    // The performance monitor stores a missing frame rate as -1, so the overlay must tell
    // "no frame rate yet" apart from a frame rate of 0.
    public class GameFpsTests
    {
        [Fact]
        public void FrameRate_IsUnknownUntilTheEngineReportsOne()
        {
            var overlay = new OverlayService(new OWServerCLIWrapper.OWServerCLIWrapper());
            Assert.Null(overlay.GetGameFps());

            overlay.HandleServerEvent("{\"class\":\"Overlay\",\"event\":\"fps\",\"arguments\":{\"fps\":57}}");
            Assert.Equal(57, overlay.GetGameFps());
        }
    }
}
