/*
 * Wraps a native scaling context pointer; SWS uses it for Scale and FreeContext, and FreeAuto
 * sends it to FreeContext.
 */
using FFmpeg.AutoGen;

namespace FFmpeg.Base
{
    public class SWSContext
    {
        private unsafe AutoGen.SwsContext* _context;

        public unsafe AutoGen.SwsContext* NativeObj
        {
            get { return _context; }
        }

        public unsafe SWSContext(AutoGen.SwsContext* context)
        {
            this._context = context;
        }
    }
}
