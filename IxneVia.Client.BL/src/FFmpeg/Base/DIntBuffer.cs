/*
 * Carries a native int** pointer in a public field, without owning or freeing it.
 */
namespace FFmpeg.Base
{
    public class DIntBuffer
    {
        public unsafe int** NativeObj;

        public unsafe DIntBuffer(int** buffer)
        {
            this.NativeObj = buffer;
        }
    }
}
