/*
 * Carries what a YouTube upload needs beyond the common share settings: title, description and
 * privacy. The waitForFinish flag goes to the base class and decides whether Share awaits the
 * upload or only queues it.
 */
namespace Ixnevia.Social.YouTube
{
    using Ixnevia.Social.Common.Share;
    using System.IO;

    public class YouTubeShareParams : CommonShareParams
    {
        public YouTubeShareParams() : base()
        {

        }
        public YouTubeShareParams(FileInfo asset, string title, string description, Privacy privacy, bool waitForFinish = false) : base(asset, title, waitForFinish)
        {
            Title = title;
            Description = description;
            Privacy = privacy;
        }

        public string Title { get; set; }
        public string Description { get; set; }
        public Privacy Privacy { get; set; }
    }
}
