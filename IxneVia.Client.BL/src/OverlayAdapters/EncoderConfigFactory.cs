/*
 * Builds the EncoderConfig subclass for an encoder name and binds it to the encoder id that the
 * streaming service returns for that name. An app-facing eStreamEncoder is first matched to
 * eEncoderName by member name, and the name then picks the config class. The id lookup runs before
 * the switch, so an encoder for which the service returns no id throws UnsupportedEncoderException
 * instead of yielding a config.
 */
using IxneVia.BL.Interfaces.Services;
using System;

namespace IxneVia.Client.BL.OverlayAdapters
{
    public sealed class EncoderConfigFactory
    {
        /// <summary>
        /// Thrown when the service gives no id for the named encoder; Encoder holds the name that
        /// was looked up.
        /// </summary>
        public class UnsupportedEncoderException : Exception
        {
            public string Encoder { get; private set; }
            public UnsupportedEncoderException(string encoder)
            {
                this.Encoder = encoder;
            }
        }

        /// <summary>
        /// The same for an encoder as an app names it: the encoder of the same name; null for a
        /// name with no encoder of its own (AUTO).
        /// </summary>
        public static EncoderConfig CreateEncoder(IOverlayServiceStreaming streamingService, IxneVia.BL.Interfaces.ODKv2.eStreamEncoder encoder)
        {
            EncoderConfig.eEncoderName name;
            // Parsing the member name is case-sensitive, and a failed parse returns null before
            // the service is consulted.
            if (!Enum.TryParse(encoder.ToString(), out name))
            {
                return null;
            }
            return CreateEncoder(streamingService, name);
        }

        public static EncoderConfig CreateEncoder(IOverlayServiceStreaming streamingService, EncoderConfig.eEncoderName encoder)
        {
            // 'NVIDIA_NVENC' is mapped to 'NVIDIA_NVENC_NEW'
            if (encoder == EncoderConfig.eEncoderName.NVIDIA_NVENC)
            {
                encoder = EncoderConfig.eEncoderName.NVIDIA_NVENC_NEW;
            }
            var encoderNameStr = encoder.ToString();
            // With OverlayServiceStreaming this is null until a query reply has been cached, and
            // also for entries that are not both enabled and valid, so such calls throw below.
            var encoderId = streamingService.GetSupportedEnabledEncoderId(encoderNameStr);
            if (string.IsNullOrEmpty(encoderId))
            {
                throw new UnsupportedEncoderException(encoderNameStr);
            }

            // The AV1 names reuse the H.264 classes, so their config reports Name as INTEL,
            // AMD_AMF or NVIDIA_NVENC_NEW while carrying the AV1 encoder id.
            switch (encoder)
            {
                case EncoderConfig.eEncoderName.INTEL:
                case EncoderConfig.eEncoderName.INTEL_AV1:
                    return new EncoderConfigIntel(encoderId);
                case EncoderConfig.eEncoderName.INTEL_HEVC:
                    return new EncoderConfigIntelHEVC(encoderId);
                case EncoderConfig.eEncoderName.X264:
                    return new EncoderConfigX264(encoderId);
                case EncoderConfig.eEncoderName.AMD_AMF:
                case EncoderConfig.eEncoderName.AMD_AMF_AV1:
                    return new EncoderConfigAmdAmf(encoderId);
                case EncoderConfig.eEncoderName.AMD_AMF_HEVC:
                    return new EncoderConfigAmdAmfHEVC(encoderId);
                case EncoderConfig.eEncoderName.NVIDIA_NVENC_HEVC:
                    return new EncoderConfigNvidiaNvencHEVC(encoderId);
                case EncoderConfig.eEncoderName.NVIDIA_NVENC:
                case EncoderConfig.eEncoderName.NVIDIA_NVENC_NEW:
                case EncoderConfig.eEncoderName.NVIDIA_NVENC_AV1:
                    return new EncoderConfigNvidiaNvencH264(encoderId);
                default:
                    throw new NotSupportedException("Invalid '" + encoder.ToString() + "' not supported");
            }
        }
   }
}
