/*
 * Pairs a raw IntPtr with a type tag T, which PointerType reports; the pointer is set once in the
 * constructor.
 */
using System;

namespace FFmpeg.Base
{
    public class DefinedPointer<T>
    {
        public Type PointerType
        {
            get { return typeof (T); }
        }

        public IntPtr IntPtr { get; private set; }

        public DefinedPointer(IntPtr intPtr)
        {
            this.IntPtr = intPtr;
        }
    }
}
