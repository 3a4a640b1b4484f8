/*
 * Carries a native pointer-to-pointers, the form SWS.Scale takes for multi-plane arguments.
 */
namespace FFmpeg.Base
{
    public class DByteBuffer
    {
        public unsafe byte** NativeObj;

        public unsafe DByteBuffer(byte** buffer)
        {
            this.NativeObj = buffer;
        }
    }
}
