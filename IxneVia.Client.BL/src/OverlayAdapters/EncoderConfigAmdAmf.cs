/*
 * Configures the AMD AMF H.264 encoder: three presets that serialize as their lowercase EnumMember
 * text, no B-frames, the FILL profile and a 1920 maximum frame width. Its rate-control filter
 * turns RC_VBR_LAT and anything from CRF upward into RC_VBR.
 */
using System.Runtime.Serialization;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.BL.OverlayAdapters
{
    public class EncoderConfigAmdAmf : EncoderConfig<EncoderConfigAmdAmf.ePreset>
    {
        public enum ePreset
        {
            [EnumMember(Value = "balanced")]BALANCED,
            [EnumMember(Value = "speed")]SPEED,
            [EnumMember(Value = "quality")]QUALITY,
        }

        public EncoderConfigAmdAmf(string encoderId) : base(encoderId)
        {
            this.MaxBFrames = 0;
            profile = eProfiles.FILL;
        }

        public override int MaxFrameWidth => 1920;

        public override eEncoderName Name { get { return eEncoderName.AMD_AMF; } }

        protected override void SetRateControl(eRateControl rateControl)
        {
            // Example: CRF and RC_VBR_LAT both become RC_VBR.
            if (rateControl >= eRateControl.CRF || rateControl == eRateControl.RC_VBR_LAT)
                rateControl = eRateControl.RC_VBR;
            this.rateControl = rateControl;
        }

        public override void SetPreset(ePreset preset)
        {
            this.preset = preset;
        }
    }
}
