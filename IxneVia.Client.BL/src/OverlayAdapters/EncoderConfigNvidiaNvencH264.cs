/*
 * Configures the NVIDIA NVENC H.264 encoder. It combines a legacy preset enum serialized through
 * its EnumMember text with an optional ePreset2 level that starts null. It also carries tune and
 * multipass strings with their starting values, the FILL profile, and a rate-control filter that
 * maps everything above RC_VBR_LAT to RC_CBR.
 */
using Newtonsoft.Json;
using IxneVia.BL.Interfaces.Enums;
using System.Runtime.Serialization;

namespace IxneVia.Client.BL.OverlayAdapters
{
    public class EncoderConfigNvidiaNvencH264 : EncoderConfig<EncoderConfigNvidiaNvencH264.ePreset>
    {
        public enum ePreset
        {
            /// <summary>
            /// AUTOMATIC and DEFAULT share value 0, which is also default(T), so preset text that
            /// fails to parse ends up at this value.
            /// </summary>
            [EnumMember(Value = "default")] AUTOMATIC = 0,
            DEFAULT = 0,
            [EnumMember(Value = "hq")] HIGH_QUALITY = 2,
            [EnumMember(Value = "hp")] HIGH_PERFORMANCE = 3,
            [EnumMember(Value = "ll")] LOW_LATENCY = 5,
            [EnumMember(Value = "llhp")] HIGH_PERFORMANCE_LOW_LATENCY = 6,
            [EnumMember(Value = "llhq")] HIGH_QUALITY_LOW_LATENCY = 7,
            [EnumMember(Value = "lossless")] LOSSLESS = 8,
            [EnumMember(Value = "mq")] PRESET_MAX_QUALITY = 10
        }

        public enum ePreset2
        {
            Default = 0,
            /// <summary>
            /// P1 to P7 take the values 1 to 7, following Default at 0.
            /// </summary>
            P1,
            P2,
            P3,
            P4,
            P5,
            P6,
            P7,
        }

        public ePreset2? preset2 = null;

        public string tune = "hq";
        public string multipass = "qres";
        public EncoderConfigNvidiaNvencH264(string encoderId) : base(encoderId)
        {
            profile = eProfiles.FILL;
        }

        [JsonIgnore]
        public override eEncoderName Name { get { return eEncoderName.NVIDIA_NVENC_NEW; } }

        public override void SetPreset(ePreset preset)
        {
            if (preset == ePreset.AUTOMATIC)
            {
                preset = ePreset.DEFAULT;
            }

            this.preset = preset;
        }

        protected override void SetRateControl(eRateControl rateControl)
        {
            if (rateControl > eRateControl.RC_VBR_LAT)
                rateControl = eRateControl.RC_CBR;
            this.rateControl = rateControl;
        }
    }
}
