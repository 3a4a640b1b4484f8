/*
 * Wraps native libavformat calls: OpenInput opens a file into a managed context wrapper, which
 * callers then pass to FindStreamInfo to read stream details.
 */
using FFmpeg.AutoGen;

namespace FFmpeg.Base
{
    public class AVFormat
    {
        /// <summary>
        /// Returns null rather than throwing when the native open returns nonzero.
        /// </summary>
        public static unsafe AVFormatContext OpenInput(string filename)
        {
            // Starting at null lets the native open allocate the context itself.
            AutoGen.AVFormatContext* avFormatContext = null;
            if ( FFmpegInvoke.avformat_open_input(&avFormatContext, filename, null, null) == 0 )
            {
                return new AVFormatContext(avFormatContext);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Check OpenInput's result for null first, since NativeObj is read here without a check.
        /// </summary>
        public static unsafe bool FindStreamInfo(AVFormatContext context)
        {
            return FFmpegInvoke.avformat_find_stream_info(context.NativeObj, null) >= 0;
        }
    }
}
