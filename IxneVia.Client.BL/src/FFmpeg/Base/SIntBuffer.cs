/*
 * Carries a native int pointer, such as a stride array for SWS.Scale. GetArrayComponent does not
 * check index against any length, so the caller must keep it in range.
 */
namespace FFmpeg.Base
{
    public class SIntBuffer
    {
        public unsafe int* NativeObj;

        public unsafe SIntBuffer(int* buffer)
        {
            this.NativeObj = buffer;
        }

        public unsafe int GetArrayComponent(int index)
        {
            return NativeObj[index];
        }
    }
}
