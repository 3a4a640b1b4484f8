// Stand-in for FFmpeg.AutoGen 1.x: the bindings to the native FFmpeg libraries (avformat, avcodec,
// swscale). Only the members the client calls. There are no native codecs or demuxers here: opening,
// probing and decoding report an error code; picture sizing, filling and freeing do the real work
// on managed-allocated memory.
using System;
using System.Runtime.InteropServices;

namespace FFmpeg.AutoGen
{
    public enum AVMediaType
    {
        AVMEDIA_TYPE_UNKNOWN = -1,
        AVMEDIA_TYPE_VIDEO = 0,
        AVMEDIA_TYPE_AUDIO = 1,
        AVMEDIA_TYPE_DATA = 2,
        AVMEDIA_TYPE_SUBTITLE = 3,
        AVMEDIA_TYPE_ATTACHMENT = 4,
        AVMEDIA_TYPE_NB = 5,
    }

    public enum AVCodecID
    {
    }

    public enum AVPixelFormat
    {
        PIX_FMT_YUV420P = 0,
        PIX_FMT_RGB24 = 2,
        PIX_FMT_BGR24 = 3,
        PIX_FMT_GRAY8 = 8,
        PIX_FMT_BGRA = 28,
    }

    public unsafe struct AVPicture
    {
        public byte* data_0, data_1, data_2, data_3, data_4, data_5, data_6, data_7;
        public fixed int linesize[8];
    }

    /// <summary>Starts with the AVPicture fields, so a frame can be filled as a picture.</summary>
    public unsafe struct AVFrame
    {
        public byte* data_0, data_1, data_2, data_3, data_4, data_5, data_6, data_7;
        public fixed int linesize[8];
        public int width, height, format;
    }

    public unsafe struct AVPacket
    {
        public byte* data;
        public int size;
        public int stream_index;
    }

    public struct AVCodec { public AVMediaType type; public AVCodecID id; }

    public struct AVCodecContext
    {
        public AVMediaType codec_type;
        public AVCodecID codec_id;
        public int width, height;
        public AVPixelFormat pix_fmt;
    }

    public unsafe struct AVStream { public int index; public AVCodecContext* codec; }

    public unsafe struct AVFormatContext { public uint nb_streams; public AVStream** streams; }

    public struct AVInputFormat { }

    public struct AVDictionary { }

    public struct SwsContext { }

    public static unsafe class FFmpegInvoke
    {
        /// <summary>The error code returned where the native libraries would be needed.</summary>
        public const int AVERROR_DECODER_NOT_FOUND = -1128613112;

        public static void av_register_all() { }
        public static void avcodec_register_all() { }
        public static void avdevice_register_all() { }
        public static void avfilter_register_all() { }
        public static int avformat_network_init() { return 0; }

        public static int avformat_open_input(AVFormatContext** ps, string filename, AVInputFormat* fmt, AVDictionary** options)
        {
            *ps = null;
            return AVERROR_DECODER_NOT_FOUND;
        }

        public static int avformat_find_stream_info(AVFormatContext* ic, AVDictionary** options)
        {
            return ic == null ? -22 : AVERROR_DECODER_NOT_FOUND;
        }

        public static int avcodec_copy_context(AVCodecContext* dest, AVCodecContext* src)
        {
            if (dest == null || src == null) return -22;
            *dest = *src;
            return 0;
        }

        public static int avcodec_open2(AVCodecContext* avctx, AVCodec* codec, AVDictionary** options)
        {
            return AVERROR_DECODER_NOT_FOUND;
        }

        public static int avcodec_decode_video2(AVCodecContext* avctx, AVFrame* picture, int* got_picture_ptr, AVPacket* avpkt)
        {
            *got_picture_ptr = 0;
            return AVERROR_DECODER_NOT_FOUND;
        }

        public static int avcodec_close(AVCodecContext* avctx) { return 0; }

        /// <summary>Bytes per pixel of the packed formats, or 0 for the planar YUV 4:2:0 one.</summary>
        private static int bytesPerPixel(AVPixelFormat format)
        {
            switch (format)
            {
                case AVPixelFormat.PIX_FMT_RGB24:
                case AVPixelFormat.PIX_FMT_BGR24: return 3;
                case AVPixelFormat.PIX_FMT_BGRA: return 4;
                case AVPixelFormat.PIX_FMT_GRAY8: return 1;
                case AVPixelFormat.PIX_FMT_YUV420P: return 0;
                default: return -1;
            }
        }

        public static int avpicture_get_size(AVPixelFormat pix_fmt, int width, int height)
        {
            var bpp = bytesPerPixel(pix_fmt);
            if (bpp < 0 || width <= 0 || height <= 0) return -22;
            if (bpp > 0) return width * height * bpp;
            var chromaW = (width + 1) / 2;
            var chromaH = (height + 1) / 2;
            return width * height + 2 * chromaW * chromaH;
        }

        /// <summary>Points the picture's planes into ptr; returns the size used, or a negative error.</summary>
        public static int avpicture_fill(AVPicture* picture, byte* ptr, AVPixelFormat pix_fmt, int width, int height)
        {
            var size = avpicture_get_size(pix_fmt, width, height);
            if (size < 0) return size;
            *picture = default(AVPicture);
            var bpp = bytesPerPixel(pix_fmt);
            picture->data_0 = ptr;
            if (bpp > 0)
            {
                picture->linesize[0] = width * bpp;
                return size;
            }
            var chromaW = (width + 1) / 2;
            var chromaH = (height + 1) / 2;
            picture->linesize[0] = width;
            picture->linesize[1] = chromaW;
            picture->linesize[2] = chromaW;
            picture->data_1 = ptr + width * height;
            picture->data_2 = picture->data_1 + chromaW * chromaH;
            return size;
        }

        public static int sws_scale(SwsContext* c, byte** srcSlice, int* srcStride, int srcSliceY, int srcSliceH, byte** dst, int* dstStride)
        {
            return c == null ? -22 : AVERROR_DECODER_NOT_FOUND;
        }

        public static void sws_freeContext(SwsContext* swsContext) { }

        public static void av_free(void* ptr)
        {
            if (ptr != null) Marshal.FreeHGlobal(new IntPtr(ptr));
        }

        public static void av_free_packet(AVPacket* pkt)
        {
            if (pkt == null) return;
            pkt->data = null;
            pkt->size = 0;
        }
    }
}
