/*
 * The AMF HEVC variant: its constructor runs after the AMF one and replaces FILL with the MAIN
 * profile.
 */
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.BL.OverlayAdapters
{
    public class EncoderConfigAmdAmfHEVC : EncoderConfigAmdAmf
    {
        public EncoderConfigAmdAmfHEVC(string encoderId) : base(encoderId)
        {
            profile = eProfiles.MAIN;
        }
        public override eEncoderName Name { get { return eEncoderName.AMD_AMF_HEVC; } }
    }
}
