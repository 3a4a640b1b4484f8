/*
 * Wraps a native packet pointer that is either supplied by the caller or backed by a managed
 * packet struct pinned on the heap, so native code can write into it.
 */
using System.Runtime.InteropServices;
using FFmpeg.AutoGen;

namespace FFmpeg.Base
{
    public class AVPacket
    {
        private unsafe AutoGen.AVPacket* _packet;
        private GCHandle _handle;

        public unsafe AutoGen.AVPacket* NativeObj
        {
            get { return _packet; }
        }

        public GCHandle Handle
        {
            get { return _handle; }
        }

        public unsafe int StreamIndex
        {
            get { return _packet->stream_index; }
        }

        public unsafe AVPacket(AutoGen.AVPacket* packet)
        {
            _packet = packet;
        }

        public unsafe AVPacket()
        {
            // Pinning keeps the boxed struct at a fixed address, so the pointer taken on the next
            // line stays valid until the handle is freed.
            _handle = GCHandle.Alloc(new AutoGen.AVPacket(), GCHandleType.Pinned);
            _packet = (AutoGen.AVPacket*) _handle.AddrOfPinnedObject().ToPointer();

        }
    }
}
