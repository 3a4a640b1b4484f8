/*
 * Holds a native format context pointer so it can be passed between wrappers; it adds no behaviour
 * and does not free the pointer.
 */
using FFmpeg.AutoGen;

namespace FFmpeg.Base
{
    public class AVFormatContext
    {
        private unsafe AutoGen.AVFormatContext* _formatContext;

        public unsafe AutoGen.AVFormatContext* NativeObj
        {
            get { return _formatContext;}
        }

        public unsafe AVFormatContext(AutoGen.AVFormatContext* formatContext)
        {
            this._formatContext = formatContext;
        }
    }
}
