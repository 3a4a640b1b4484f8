/*
 * Configures the CPU x264 encoder with ten presets, from ULTRAFAST to PLACEBO, serialized as their
 * lowercase EnumMember text. The constructor sets a two-second keyframe interval, ULTRAFAST and
 * RC_CBR directly. SetPramaters only applies the preset, so the rate control passed to it is
 * dropped.
 */
using Newtonsoft.Json;
using IxneVia.BL.Interfaces.Enums;
using System.Runtime.Serialization;

namespace IxneVia.Client.BL.OverlayAdapters
{
    public class EncoderConfigX264 : EncoderConfig<EncoderConfigX264.ePreset>
    {
        public enum ePreset
        {
            [EnumMember(Value = "ultrafast")] ULTRAFAST,
            [EnumMember(Value = "superfast")] SUPERFAST,
            [EnumMember(Value = "veryfast")] VERYFAST,
            [EnumMember(Value = "faster")] FASTER,
            [EnumMember(Value = "fast")] FAST,
            [EnumMember(Value = "medium")] MEDIUM,
            [EnumMember(Value = "slow")] SLOW,
            [EnumMember(Value = "slower")] SLOWER,
            [EnumMember(Value = "veryslow")] VERYSLOW,
            [EnumMember(Value = "placebo")] PLACEBO
        }

        public EncoderConfigX264(string encoderId) : base(encoderId)
        {
            KeyframeIntervalInSeconds = 2;
            this.preset = ePreset.ULTRAFAST;
            // Assigned straight to the field, so SetRateControl's mapping is not applied to this
            // starting value.
            this.rateControl = eRateControl.RC_CBR;
        }

        public override void SetPramaters(eRateControl rateControl, string presetStr)
        {
            // Preset text that fails to parse resets the preset to default(T), which is ULTRAFAST,
            // not to the current value.
            SetPreset(presetStr);
        }

        /// <summary>
        /// CBR and VBR are kept, other values below ABR (14) become CBR, and ABR and above pass
        /// through.
        /// </summary>
        protected override void SetRateControl(eRateControl rateControl)
        {
            switch (rateControl)
            {
                case eRateControl.RC_CBR:
                case eRateControl.RC_VBR:
                    break;
                default:
                    if (rateControl < eRateControl.ABR)
                        rateControl = eRateControl.RC_CBR;
                    break;
            }
            this.rateControl = rateControl;
        }

        public override eEncoderName Name { get { return eEncoderName.X264; } }
    }
}
