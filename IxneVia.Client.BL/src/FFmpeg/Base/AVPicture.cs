/*
 * Wraps a native picture pointer and offers static helpers that size and fill picture buffers. A
 * caller can allocate one buffer for a given format and size, then point a frame's or picture's
 * planes into it.
 */
using FFmpeg.AutoGen;

namespace FFmpeg.Base
{
    public class AVPicture
    {
        private unsafe AutoGen.AVPicture* _picture;

        public unsafe AutoGen.AVPicture* NativeObj
        {
            get { return _picture; }
        }

        public unsafe AVPicture(AutoGen.AVPicture* picture)
        {
            this._picture = picture;
        }

        public static int GetSize(AVPixelFormat format, int width, int height)
        {
            return FFmpegInvoke.avpicture_get_size(format, width, height);
        }

        public static unsafe bool Fill(AVFrame frame, SByteBuffer buffer, AVPixelFormat format, int width, int height)
        {
            // The cast works because a native frame begins with the same data and linesize arrays
            // as a native picture. A non-negative result counts as success.
            return FFmpegInvoke.avpicture_fill((AutoGen.AVPicture*)frame.NativeObj, buffer.NativeObj, format, width, height) >= 0;
        }

        public static unsafe bool Fill(AVPicture picture, SByteBuffer buffer, AVPixelFormat format, int width, int height)
        {
            // The native call returns the picture size, or a negative error code.
            return FFmpegInvoke.avpicture_fill(picture.NativeObj, buffer.NativeObj, format, width, height) >= 0;
        }
    }
}
