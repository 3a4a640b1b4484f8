using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.BL.OverlayAdapters
{
    /// <summary>
    /// The settings of one video encoder of the capture engine, written to the engine as JSON in
    /// the engine's own setting names.
    /// </summary>
    public abstract class EncoderConfig
    {
        /// <summary>
        /// The encoders the client offers; the names are the ones the engine and the settings use.
        /// </summary>
        public enum eEncoderName
        {
            X264,
            INTEL,
            INTEL_HEVC,
            INTEL_AV1,
            NVIDIA_NVENC,
            NVIDIA_NVENC_NEW,
            NVIDIA_NVENC_HEVC,
            NVIDIA_NVENC_AV1,
            AMD_AMF,
            AMD_AMF_HEVC,
            AMD_AMF_AV1,
        }

        protected EncoderConfig(string encoderId)
        {
            EncoderId = encoderId;
        }

        /// <summary>The engine's id of the encoder.</summary>
        [JsonProperty("encoder_id")]
        public string EncoderId { get; private set; }

        [JsonIgnore]
        public abstract eEncoderName Name { get; }

        /// <summary>The widest frame the encoder takes; 0 for no limit.</summary>
        [JsonIgnore]
        public virtual int MaxFrameWidth => 0;

        [JsonProperty("keyint_sec")]
        public ushort KeyframeIntervalInSeconds { get; set; }

        [JsonProperty("bf", NullValueHandling = NullValueHandling.Ignore)]
        public int? MaxBFrames { get; set; }

        [JsonProperty("profile", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public eProfiles? profile;

        [JsonProperty("rate_control")]
        [JsonConverter(typeof(StringEnumConverter))]
        public eRateControl rateControl;

        /// <summary>Sets the rate control, as far as the encoder supports it.</summary>
        protected abstract void SetRateControl(eRateControl rateControl);

        /// <summary>Returns the preset name that the given text would set.</summary>
        public abstract string ValidatePreset(string presetStr);

        public abstract void SetPramaters(eRateControl rateControl, string presetStr);

        /// <summary>The settings as the JSON object the engine reads.</summary>
        public string ToOBSJsonCongif()
        {
            return JsonConvert.SerializeObject(this, Formatting.None);
        }
    }
}
