/*
 * Wraps a native codec context pointer. Each access reads the stream type, codec id, frame size
 * and pixel format straight from the native struct, so the values follow whatever the native side
 * has last written.
 */
using FFmpeg.AutoGen;

namespace FFmpeg.Base
{
    public class AVCodecContext
    {
        private unsafe AutoGen.AVCodecContext* _codecContext;

        public unsafe AutoGen.AVCodecContext* NativeObj
        {
            get { return (_codecContext); }
        }

        public unsafe AVMediaType CodecType
        {
            // Goes through AVMediaTypeAdapter, which throws for native values it does not map.
            get { return AVMediaTypeAdapter.ToWrapped(_codecContext->codec_type); }
        }

        public unsafe AVCodecID CodecId
        {
            get { return _codecContext->codec_id; }
        }

        public unsafe int Width
        {
            get { return _codecContext->width; }
        }

        public unsafe int Height
        {
            get { return _codecContext->height; }
        }

        public unsafe AVPixelFormat PixelFormat
        {
            get { return _codecContext->pix_fmt; }
        }

        public unsafe AVCodecContext(AutoGen.AVCodecContext* codecContext)
        {
            this._codecContext = codecContext;
        }
    }
}
