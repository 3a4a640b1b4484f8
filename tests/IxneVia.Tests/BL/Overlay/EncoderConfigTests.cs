using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.OverlayAdapters;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IxneVia.Tests.BL.Overlay
{
    public class EncoderConfigTests
    {
        [Fact]
        public void X264_KeepsItsRateControlAndWritesThePresetInTheEnginesForm()
        {
            var config = new EncoderConfigX264("obs_x264");

            config.SetPramaters(eRateControl.RC_VBR, "MEDIUM");
            var json = JObject.Parse(config.ToOBSJsonCongif());

            Assert.Equal("medium", (string)json["preset"]);
            Assert.Equal("CBR", (string)json["rate_control"]);
            Assert.Equal(2, (int)json["keyint_sec"]);
            Assert.Equal("obs_x264", (string)json["encoder_id"]);
        }

        [Fact]
        public void UnknownPreset_FallsBackToTheFirstPreset()
        {
            var config = new EncoderConfigX264("obs_x264");

            Assert.Equal("ULTRAFAST", config.ValidatePreset("no-such-preset"));
            config.SetPreset("no-such-preset");
            Assert.Equal(EncoderConfigX264.ePreset.ULTRAFAST, config.preset);
        }
    }
}
