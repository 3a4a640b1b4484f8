/*
 * Bundles what a Discord share needs: the file, the target channel and the message text, plus
 * optional trimming and game and event details. Each value is set once in the constructor, and
 * private setters keep it from being reassigned later.
 */
using ODKv2API;
using System.IO;

namespace IxneVia.Client.BL.DiscordAdapters
{
    public class DiscordShareParams
    {
        /// <summary>
        /// Only asset, channelId and content must be passed; every other argument defaults to null
        /// when omitted.
        /// </summary>
        public DiscordShareParams(
            FileInfo asset,
            string channelId,
            string content,
            VideoCompositionSegment trimming = null,
            int? gameClassId = null,
            string gameTitle = null,
            string[] events = null,
            object metadata = null)
        {
            Asset = asset;
            ChannelId = channelId;
            Content = content;
            Trimming = trimming;
            GameClassId = gameClassId;
            GameTitle = gameTitle;
            Events = events;
            Metadata = metadata;
        }

        public FileInfo Asset { get; private set; }
        public string ChannelId { get; private set; }
        public string Content { get; private set; }

        /// <summary>
        /// Null unless a segment was passed to the constructor.
        /// </summary>
        public VideoCompositionSegment Trimming { get; private set; }

        public int? GameClassId { get; private set; }
        public string GameTitle { get; private set; }
        public string[] Events { get; private set; }
        public object Metadata { get; private set; }
    }
}
