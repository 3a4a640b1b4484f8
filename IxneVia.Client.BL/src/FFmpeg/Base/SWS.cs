/*
 * Passes scaling and freeing calls on to libswscale, taking either single-plane byte buffers or
 * pointer-to-pointer buffers.
 */
using FFmpeg.AutoGen;

namespace FFmpeg.Base
{
    public class SWS
    {
        public static unsafe void Scale(SWSContext context, SByteBuffer srcSlice, SIntBuffer srcStride, int srcSliceY, int srcSliceH, SByteBuffer dest, SIntBuffer dstStride)
        {
            // fixed pins both buffer objects and yields the address of each NativeObj field. This
            // gives sws_scale a one-element plane array, so only the first plane is read or
            // written.
            fixed (byte** srcSlicePtr = &srcSlice.NativeObj, destPtr = &dest.NativeObj)
            {
                FFmpegInvoke.sws_scale(context.NativeObj, srcSlicePtr, srcStride.NativeObj, srcSliceY, srcSliceH, destPtr, dstStride.NativeObj);
            }
        }

        public static unsafe void Scale(SWSContext context, DByteBuffer srcSlice, SIntBuffer srcStride, int srcSliceY, int srcSliceH, DByteBuffer dest, SIntBuffer dstStride)
        {
            FFmpegInvoke.sws_scale(context.NativeObj, srcSlice.NativeObj, srcStride.NativeObj, srcSliceY, srcSliceH, dest.NativeObj, dstStride.NativeObj);
        }

        public static unsafe void FreeContext(SWSContext context)
        {
            FFmpegInvoke.sws_freeContext(context.NativeObj);
        }
    }
}
