/*
 * Wraps a native frame pointer. Data0 hands out the frame's first data plane as an SByteBuffer,
 * the form that SWS.Scale and FreeAuto accept.
 */
using FFmpeg.AutoGen;

namespace FFmpeg.Base
{
    public class AVFrame
    {
        private unsafe AutoGen.AVFrame* _frame;

        public unsafe AutoGen.AVFrame* NativeObj
        {
            get { return _frame; }
        }

        public SByteBuffer Data0
        {
            get
            {
                unsafe {
                    return new SByteBuffer(_frame->data_0);
                }
            }
        }

        public unsafe AVFrame(AutoGen.AVFrame* frame)
        {
            this._frame = frame;
        }
    }
}
