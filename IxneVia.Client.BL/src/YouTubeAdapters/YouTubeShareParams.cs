/*
 * Carries the details of one YouTube share, fixed at construction by private setters, with
 * trimming, game class id, tags and metadata optional. Tags are filtered on the way in: null stays
 * null, and otherwise null and empty entries are dropped.
 */
using System.IO;
using System.Linq;
using IxneVia.Client.CommonUtils.JsonSerializers;
using ODKv2API;

namespace IxneVia.Client.BL.YouTubeAdapters
{
    public class YouTubeShareParams
    {
        public YouTubeShareParams(FileInfo asset, string title, string description, Privacy privacy, VideoCompositionSegment trimming = null, int? gameClassId = null, string[] tags = null, object metadata = null)
        {
            Asset = asset;
            Title = title;
            Description = description;
            Privacy = privacy;
            Trimming = trimming;
            GameClassId = gameClassId;
            Tags = RemoveNullTags(tags);
            Metadata = metadata;
        }

        public FileInfo Asset { get; private set; }
        public string Title { get; private set; }
        public string Description { get; private set; }
        public Privacy Privacy { get; private set; }
        public VideoCompositionSegment Trimming { get; private set; }
        public int? GameClassId { get; private set; }
        public string[] Tags { get; private set; }
        public object Metadata { get; private set; }

        /// <summary>
        /// For {"a", "", null} the result is {"a"}, and an array holding only empty entries becomes
        /// an empty array, not null.
        /// </summary>
        private string[] RemoveNullTags(string[] tags)
        {
            if (tags == null)
            {
                return null;
            }
            return tags.Where(tag => !string.IsNullOrEmpty(tag)).ToArray();
        }
    }
}
