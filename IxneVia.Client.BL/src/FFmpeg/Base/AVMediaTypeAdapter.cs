/*
 * Maps the native media-type enum one to one onto the wrapper's own AVMediaType; for example,
 * AVMEDIA_TYPE_VIDEO becomes Video.
 */
using System;
using FFmpeg.AutoGen;

namespace FFmpeg.Base
{
    public static class AVMediaTypeAdapter
    {
        public static AVMediaType ToWrapped(AutoGen.AVMediaType type)
        {
            switch (type)
            {
                case AutoGen.AVMediaType.AVMEDIA_TYPE_UNKNOWN:
                    return AVMediaType.Unknown;
                case AutoGen.AVMediaType.AVMEDIA_TYPE_VIDEO:
                    return AVMediaType.Video;
                case AutoGen.AVMediaType.AVMEDIA_TYPE_AUDIO:
                    return AVMediaType.Audio;
                case AutoGen.AVMediaType.AVMEDIA_TYPE_DATA:
                    return AVMediaType.Data;
                case AutoGen.AVMediaType.AVMEDIA_TYPE_SUBTITLE:
                    return AVMediaType.Subtitle;
                case AutoGen.AVMediaType.AVMEDIA_TYPE_ATTACHMENT:
                    return AVMediaType.Attachment;
                case AutoGen.AVMediaType.AVMEDIA_TYPE_NB:
                    return AVMediaType.NB;
            }

            // Reached only for values outside the listed cases, such as an integer cast into the
            // enum that names no member. Callers like AVCodecContext.CodecType then get this
            // exception instead of a result.
            throw new Exception("Unsupported AVMediaType " + type);
        }
    }
}
