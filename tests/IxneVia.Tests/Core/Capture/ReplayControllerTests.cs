using IxneVia.Client.BL;
using IxneVia.Client.Core.Capture.Replays;
using Ixnevia.ODK.Common.ODKv2API.Streaming;
using Xunit;

namespace IxneVia.Tests.Core.Capture
{
    // An app turns replays on through its replay controller; with no overlay engine running
    // the replay stream does not start, the app hears why, and replays stay off.
    public class ReplayControllerTests
    {
        [Fact]
        public void TurnOn_WithNoEngine_ReportsTheFailure_AndReplaysStayOff()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var controller = new Controller("Replay Test", "replay-test-app");
            var settings = new ODKv2API.ReplaysSettings
            {
                settings = new ODKv2API.ReplayStreamParams { audio = new ODKv2API.StreamAudioOptions(), video = new ODKv2API.ReplayVideoOptions { buffer_length = 30000 } },
                highlights = new ODKv2API.ReplayHighlightsSetting { enable = true, requiredHighlights = new[] { "kill" } },
            };

            bool? started = null;
            Controller.ReplayCallbackData info = null;
            controller.TurnOn(settings, (success, data) => { started = success; info = data; });

            Assert.False(started);
            Assert.Equal("replay capture did not start", info.Error);
            Assert.Equal(CaptureErrorCode.ControllerInternalError, info.ErrorCode);
            Assert.False(controller.IsRunning());
            Assert.False(Service.Instance.IsRunning);

            // A replay or a turn-off is refused while replays are off.
            string captureError = null;
            controller.CaptureReplay(5000, 0, (success, data, error, code) => captureError = success ? null : error, null);
            Assert.Equal("replays are not on", captureError);
            bool? stopped = null;
            controller.TurnOff((success, data) => stopped = success);
            Assert.False(stopped);
        }
    }
}
