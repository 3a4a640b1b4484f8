/*
 * The NVENC HEVC variant: after the H.264 constructor sets FILL, this one switches to the MAIN
 * profile, and everything else is inherited.
 */
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.BL.OverlayAdapters
{
    public class EncoderConfigNvidiaNvencHEVC : EncoderConfigNvidiaNvencH264
    {
        public EncoderConfigNvidiaNvencHEVC(string encoderId) : base(encoderId)
        {
            profile = eProfiles.MAIN;
        }
        public override eEncoderName Name { get { return eEncoderName.NVIDIA_NVENC_HEVC; } }
    }
}
