using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.Core.Capture;
using Xunit;

namespace IxneVia.Tests.Core.Capture
{
    // An app's capture request turned into the engine's video options.
    public class CaptureSettingsTests
    {
        [Fact]
        public void EncoderRequest_NoneIsX264_AutoIsNvencAndRefusedWhereTheMachineLacksIt()
        {
            var options = new StreamingVideoOptions();
            string error = null;

            Assert.True(Settings.applyEncoderSettings(new ODKv2API.ReplayVideoOptions(), ref options, ref error));
            Assert.IsType<EncoderConfigX264>(options.encoderConfig);

            var auto = new ODKv2API.ReplayVideoOptions { encoder = new ODKv2API.StreamingVideoEncoderSettings { name = eStreamEncoder.AUTO } };
            Assert.False(Settings.applyEncoderSettings(auto, ref options, ref error));
            Assert.Equal(eStreamEncoder.NVIDIA_NVENC, auto.encoder.name);
            Assert.Contains("NVIDIA_NVENC encoder is not supported", error);
        }

        [Fact]
        public void GameWindowCapture_TheAppsOwnChoiceWins()
        {
            var video = new ODKv2API.ReplayVideoOptions();
            Assert.False(video.IsOOPOWindowCaptureDisabled());

            video.game_window_capture = new ODKv2API.GameWindowCaptureOptions { enable_when_available = false };
            Assert.True(video.IsOOPOWindowCaptureDisabled());
        }
    }
}
