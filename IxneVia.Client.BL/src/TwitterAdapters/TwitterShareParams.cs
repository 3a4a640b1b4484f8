/*
 * Carries the arguments of one Twitter share as a read-only bundle: the media file, the text and
 * optional trimming, game class, events and metadata.
 */
using IxneVia.Client.BL;
using IxneVia.Client.BL.BaseAdapters;
using System.IO;

namespace IxneVia.Client.BL.TwitterAdapters
{
    public class TwitterShareParams
    {
        /// <summary>
        /// Only asset and content are required. The optional arguments default to null, so a
        /// consumer must treat each of them as possibly absent.
        /// </summary>
        public TwitterShareParams(FileInfo asset, string content, ODKv2API.VideoCompositionSegment trimming = null, int? gameClassId = null, string[] events = null, object metadata = null)
        {
            this.Asset = asset;
            this.Content = content;
            this.Trimming = trimming;
            this.GameClassId = gameClassId;
            this.Events = events;
            this.Metadata = metadata;
        }
        /// <summary>
        /// All setters are private, so values can be set only through the constructor.
        /// </summary>
        public FileInfo Asset
        {
            get;
            private set;
        }

        public string Content
        {
            get;
            private set;
        }

        public ODKv2API.VideoCompositionSegment Trimming
        {
            get;
            private set;
        }

        public int? GameClassId
        {
            get;
            private set;
        }

        public string[] Events
        {
            get;
            private set;
        }
		
        public object Metadata
        {
            get;
            private set;
        }
    }
}
