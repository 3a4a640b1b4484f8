/*
 * Holds one share request: the video file, the create parameters, an optional trim segment, the
 * game class id and metadata, all set once in the constructor. VideoTrimmed marks Asset as a
 * trimmed copy that the service deletes after sharing.
 */
using ODKv2API;
using IxneVia.Client.BL.SocialAdapters.Common.VideoPage;
using System.IO;

namespace IxneVia.Client.BL.GfycatAdapters
{
    public class GfycatShareParams
    {
        public GfycatShareParams(FileInfo asset, GfycatCreateParams apiParams, VideoCompositionSegment trimParams = null, int? gameClassId = null, bool videoTrimmed = false, object metadata = null)
        {
            Asset = asset;
            ApiParams = apiParams;
            TrimParams = trimParams;
            GameClassId = gameClassId;
            VideoTrimmed = videoTrimmed;
            Metadata = metadata;
        }

        public FileInfo Asset { get; private set; }
        public GfycatCreateParams ApiParams { get; private set; }
        public VideoCompositionSegment TrimParams { get; private set; }
        public int? GameClassId { get; private set; }
        public bool VideoTrimmed { get; private set; }
        public object Metadata { get; private set; }
    }
}
