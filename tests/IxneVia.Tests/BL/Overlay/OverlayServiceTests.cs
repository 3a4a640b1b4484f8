using System.Collections.Generic;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.Client.BL.OverlayAdapters;
using Xunit;

namespace IxneVia.Tests.BL.Overlay
{
    /// <summary>The overlay service over the engine's bridge.</summary>
    public class OverlayServiceTests
    {
        private static OverlayService newOverlay()
        {
            return new OverlayService(new OWServerCLIWrapper.OWServerCLIWrapper());
        }

        [Fact]
        public void EngineHotkeyEvents_ReachTheClientOnlyForItsOwnHotkeysWhileHotkeysAreOn()
        {
            var overlay = newOverlay();
            var pressed = new List<string>();
            overlay.HotKeyEvent += (s, e) => pressed.Add(e.HotKeyName + (e.IsDown ? "+" : "-"));

            overlay.AddOrUpdateHotKey("toggle_chat", 0x43, 1, false);
            overlay.HandleServerEvent("{\"class\":\"Overlay\",\"event\":\"hotkey\",\"arguments\":{\"name\":\"toggle_chat\",\"is_down\":false}}");
            overlay.HandleServerEvent("{\"class\":\"Overlay\",\"event\":\"hotkey\",\"arguments\":{\"name\":\"unknown\"}}");
            overlay.SetHotKeyEnabled(false);
            overlay.HandleServerEvent("{\"class\":\"Overlay\",\"event\":\"hotkey\",\"arguments\":{\"name\":\"toggle_chat\"}}");
            overlay.HandleServerEvent("not json");

            Assert.Equal(new[] { "toggle_chat-" }, pressed);
        }

        [Fact]
        public void ScreenshotTheEngineCannotTake_IsReportedFailedAtOnce()
        {
            var overlay = newOverlay();
            CaptureScreenShotEventArgs reported = null;
            overlay.CaptureImageReadyEvent += (s, e) => reported = e;

            overlay.Connect();
            overlay.CaptureGameScreen("shot.png", false);

            Assert.False(overlay.OverlayStarted);
            Assert.NotNull(reported);
            Assert.False(reported.IsSucceded);
            Assert.Equal("shot.png", reported.FileName);
        }
    }
}
