/*
 * Carries a native byte pointer in a public field, so SWS.Scale can pin the field and pass its
 * address. ToIntPtr converts the pointer for managed APIs.
 */
using System;

namespace FFmpeg.Base
{
    public class SByteBuffer
    {
        public unsafe byte* NativeObj;

        public unsafe SByteBuffer(byte* buffer)
        {
            this.NativeObj = buffer;
        }

        public unsafe IntPtr ToIntPtr()
        {
            return new IntPtr(this.NativeObj);
        }
    }
}
