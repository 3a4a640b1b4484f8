/*
 * Abstract parameter bag shared by every share request: the asset file and text, game details,
 * trimming, callbacks and event tags. The Events setter drops null or empty entries, so stored
 * tags are never blank; a null array stays null.
 */
using System.IO;
using System.Linq;
using Ixnevia.Video;

namespace Ixnevia.Social.Common.Share
{
    public abstract class CommonShareParams
    {
        public CommonShareParams() {}
        /// <summary>
        /// The parameterless constructor leaves WaitForFinish false, the same default this one
        /// uses.
        /// </summary>
        public CommonShareParams(FileInfo asset, string content, bool waitForFinish = false)
        {
            Asset = asset;
            Content = content;
            WaitForFinish = waitForFinish;
        }

        /// <summary>
        /// Empty string when no asset is set.
        /// </summary>
        public string AssetName => Asset?.FullName ?? string.Empty;
        public string RequestingAppUID { get; set; }

        public FileInfo Asset { get; set; }
        public string Content { get; set; }
        public string ID { get; set; }
        public VideoCompositionSegment Trimming { get; set; }
        public IShareCallbacks Callbacks { get; set; }

        public int? GameClassId { get; set; }
        public string GameTitle { get; set; }

        public bool WaitForFinish { get; set; }

        public bool UseIxneviaNotifications { get; set; }

        private string[] Tags;

        public string[] Events
        {
            get { return Tags; }
            set { Tags = RemoveNullTags(value); }
        }

        public object Metadata { get; set; }

        private string[] RemoveNullTags(string[] tags)
        {
            if (tags == null)
            {
                return null;
            }

            // For example, {"win", null, ""} becomes {"win"}.
            return tags.Where((tag) => !string.IsNullOrEmpty(tag)).ToArray();
        }
    }
}
