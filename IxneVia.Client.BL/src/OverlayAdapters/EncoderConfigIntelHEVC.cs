/*
 * The Quick Sync HEVC variant: it runs after the Intel constructor and replaces FILL with the MAIN
 * profile.
 */
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.BL.OverlayAdapters
{
    public class EncoderConfigIntelHEVC : EncoderConfigIntel
    {
        public EncoderConfigIntelHEVC(string encoderId) : base(encoderId)
        {
            profile = eProfiles.MAIN;
        }

        public override eEncoderName Name { get { return eEncoderName.INTEL_HEVC; } }
    }
}
