/*
 * Wraps a native codec pointer and offers static helpers that turn the libavcodec calls for
 * copying a context, opening a codec, decoding a video packet and closing into simple results. The
 * helpers take wrapper objects and pass on their NativeObj pointers.
 */
using FFmpeg.AutoGen;

namespace FFmpeg.Base
{
    public class AVCodec
    {
        private unsafe AutoGen.AVCodec* _codec;

        public unsafe AutoGen.AVCodec* NativeObj
        {
            get { return _codec; }
        }

        public unsafe AVCodec(AutoGen.AVCodec* codec)
        {
            this._codec = codec;
        }

        public static unsafe bool CopyContext(AVCodecContext dest, AVCodecContext src)
        {
            return FFmpegInvoke.avcodec_copy_context(dest.NativeObj, src.NativeObj) == 0;
        }

        public static unsafe bool Open2(AVCodecContext context, AVCodec codec)
        {
            return FFmpegInvoke.avcodec_open2(context.NativeObj, codec.NativeObj, null) >= 0;
        }

        /// <summary>
        /// True means only that the native call reported no error. frameFinished is set separately,
        /// and only once a whole picture has been written into frame, so a packet can decode
        /// successfully without finishing a frame.
        /// </summary>
        public static unsafe bool DecodeVideo2(AVCodecContext codecContext, AVFrame frame, out bool frameFinished, AVPacket packet)
        {
            int intFinished = 0;
            var result = FFmpegInvoke.avcodec_decode_video2(codecContext.NativeObj, frame.NativeObj, &intFinished, packet.NativeObj) >= 0;

            frameFinished = intFinished > 0;

            return result;
        }

        public static unsafe void Close(AVCodecContext codecContext)
        {
            FFmpegInvoke.avcodec_close(codecContext.NativeObj);
        }
    }
}
