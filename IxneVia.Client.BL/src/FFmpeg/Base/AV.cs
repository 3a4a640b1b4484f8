using FFmpeg.AutoGen;

namespace FFmpeg.Base
{
    /// <summary>
    /// Frees native memory handed out by the FFmpeg libraries.
    /// </summary>
    public static class AV
    {
        public static unsafe void FreeDirectly(void* ptr)
        {
            FFmpegInvoke.av_free(ptr);
        }

        public static unsafe void FreePacket(AVPacket packet)
        {
            FFmpegInvoke.av_free_packet(packet.NativeObj);
            if (packet.Handle.IsAllocated)
            {
                packet.Handle.Free();
            }
        }
    }
}
