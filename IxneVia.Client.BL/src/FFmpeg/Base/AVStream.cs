/*
 * Wraps a native stream pointer and, once at construction, builds an AVCodecContext over the
 * stream's codec field so callers can read the stream's codec settings.
 */
using FFmpeg.AutoGen;

namespace FFmpeg.Base
{
    public class AVStream
    {
        private unsafe AutoGen.AVStream* _stream;
        private AVCodecContext _codecContext;

        public unsafe AutoGen.AVStream* NativeObj
        {
            get { return _stream; }
        }

        public AVCodecContext CodecContext
        {
            get { return _codecContext; }
        }

        public unsafe int Index
        {
            get { return _stream->index; }
        }

        public unsafe AVStream(AutoGen.AVStream* stream)
        {
            this._stream = stream;
            this._codecContext = new AVCodecContext(stream->codec);
        }
    }
}
