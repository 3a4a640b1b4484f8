/*
 * Configures the Intel Quick Sync encoders. Here the preset is carried by targetUsage, which is
 * serialized as "target_usage" using its lowercase EnumMember text. The generic preset type
 * ePreset has no members and its typed setter does nothing, so preset text only takes effect when
 * it parses as an eTargetUsage name or number. The constructor starts with a MaxBFrames of 3, the
 * FILL profile and BALANCED target usage.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using IxneVia.BL.Interfaces.Enums;
using System;
using System.Runtime.Serialization;

namespace IxneVia.Client.BL.OverlayAdapters
{
    public class EncoderConfigIntel : EncoderConfig<EncoderConfigIntel.ePreset>
    {
        public enum ePreset
        {
        }

        public enum eTargetUsage
        {
            [EnumMember(Value = "quality")] QUALITY = 0,
            [EnumMember(Value = "balanced")] BALANCED = 1,
            [EnumMember(Value = "speed")] SPEED = 2,
            [EnumMember(Value = "veryslow")] VERYSLOW = 3,
            [EnumMember(Value = "slower")] SLOWER = 4,
            [EnumMember(Value = "slow")] SLOW = 5,
            [EnumMember(Value = "medium")] MEDIUM = 6,
            [EnumMember(Value = "fast")] FAST = 7,
            [EnumMember(Value = "faster")] FASTER = 8,
            [EnumMember(Value = "veryfast")] VERYFAST = 9
        }

        [JsonProperty("target_usage")]
        [JsonConverter(typeof(StringEnumConverter))]
        public eTargetUsage targetUsage { get; set; } = eTargetUsage.BALANCED;

        public EncoderConfigIntel(string encoderId) : base(encoderId)
        {
            this.MaxBFrames = 3;
            profile = eProfiles.FILL;
        }

        public override eEncoderName Name { get { return eEncoderName.INTEL; } }

        /// <summary>
        /// Ignores its argument, so the base SetPreset(string) call at the end of the string
        /// overload leaves the config unchanged.
        /// </summary>
        public override void SetPreset(ePreset preset)
        {
        }

        public override void SetPreset(string presetStr)
        {
            try
            {
                eTargetUsage targetUsagePreset = eTargetUsage.BALANCED;
                // Enum.TryParse also accepts numbers: "7" gives FAST, and an unnamed number such
                // as "42" is stored as is. The parse is case-sensitive, so "fast" fails and
                // targetUsage keeps its current value.
                if (Enum.TryParse(presetStr, out targetUsagePreset))
                {
                    targetUsage = targetUsagePreset;
                    return;
                }
            }
            catch (Exception)
            {
            }

            base.SetPreset(presetStr);
        }

        public override string ValidatePreset(string presetStr)
        {
            try
            {
                eTargetUsage targetUsagePreset = eTargetUsage.BALANCED;
                if (Enum.TryParse(presetStr, out targetUsagePreset))
                {
                    // Hands back the caller's text unchanged rather than a normalized name; "6"
                    // stays "6", and a failed parse yields "BALANCED".
                    return presetStr;
                }
            }
            catch (Exception)
            {
            }

            return eTargetUsage.BALANCED.ToString();
        }

        /// <summary>
        /// Values from VBR_LAT up to CRF, and any value above LA_CBR (13), become CBR.
        /// </summary>
        protected override void SetRateControl(eRateControl rateControl)
        {
            // The range is half-open: CRF itself is not caught here and is kept unless the next
            // check changes it.
            if (rateControl >= eRateControl.RC_VBR_LAT && rateControl < eRateControl.CRF)
            {
                rateControl = eRateControl.RC_CBR;
            }
            if (rateControl > eRateControl.LA_CBR)
            {
                rateControl = eRateControl.RC_CBR;
            }

            this.rateControl = rateControl;
        }
    }
}
