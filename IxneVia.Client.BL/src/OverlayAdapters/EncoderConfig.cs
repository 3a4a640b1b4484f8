/*
 * Holds a typed encoder preset on top of the non-generic EncoderConfig and turns preset text into
 * it. String input goes through Enum.TryParse, which is case-sensitive. Text that does not parse,
 * or a parse that throws, falls back to default(T), and that value goes to the typed SetPreset,
 * which subclasses override to filter or ignore it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using IxneVia.BL.Interfaces.Enums;
using System;

namespace IxneVia.Client.BL.OverlayAdapters
{
    public abstract class EncoderConfig<T> : EncoderConfig where T : struct
    {
        [JsonProperty("preset")]
        [JsonConverter(typeof(StringEnumConverter))]
        public T preset;

        public EncoderConfig(string encoderId) : base(encoderId)
        {
        }

        public virtual void SetPreset(string presetStr)
        {
            T preset = default(T);
            try
            {
                if (!Enum.TryParse(presetStr, out preset))
                {
                    preset = default(T);
                }
            }
            catch
            {
            }

            SetPreset(preset);
        }

        public override string ValidatePreset(string presetStr)
        {
            T preset = default(T);
            try
            {
                if (!Enum.TryParse(presetStr, out preset))
                {
                    preset = default(T);
                }
            }
            catch
            {
            }

            // Returns the member name, not the EnumMember text: with the AMF presets, "speed"
            // fails to parse and comes back as "BALANCED", while "SPEED" is returned unchanged.
            return preset.ToString();
        }

        public override void SetPramaters(eRateControl rateControl, string presetStr)
        {
            // Rate control is set before the preset; the x264 config overrides this method and
            // skips rate control.
            SetRateControl(rateControl);
            SetPreset(presetStr);
        }

        public virtual void SetPreset(T preset)
        {
            this.preset = preset;
        }
    }
}
