/*
 * Describes the settings of one hardware encoder on top of the shared EncoderConfig: a keyframe
 * interval in seconds, a preset from the enum below and a rate control mode. A subclass keeps all
 * of these fields and reports itself under a second encoder name.
 */
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Utils;

namespace IxneVia.Client.BL.OverlayAdapters
{
    public class EncoderConfigNvidiaNvEnc : EncoderConfig
    {
        public enum ePreset
        {
            AUTOMATIC,
            DEFAULT,
            HIGH_QUALITY,
            HIGH_PERFORMANCE,
            BLURAY_DISK,
            LOW_LATENCY,
            HIGH_PERFORMANCE_LOW_LATENCY,
            HIGH_QUALITY_LOW_LATENCY,
            LOSSLESS,
            HIGH_PERFORMANCE_LOSSLESS
        }

        public override eEncoderName Name
        {
            get { return eEncoderName.NVIDIA_NVENC; }
        }

        public ushort keyframeIntervalInSeconds;
        public ePreset preset;
        public eRateControl rateControl;
    }

    /// <summary>
    /// Only the reported Name differs from the base class.
    /// </summary>
    public class EncoderConfigNvidiaNvEncNew : EncoderConfigNvidiaNvEnc
    {
        public override eEncoderName Name
        {
            get { return eEncoderName.NVIDIA_NVENC_NEW; }
        }
    }
}
