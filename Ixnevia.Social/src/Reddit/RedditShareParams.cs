/*
 * Carries the inputs for one Reddit share on top of the common share parameters: the file to post,
 * the target subreddit, the post title and a flair id. The title is passed to the base constructor
 * and also kept in this class's own Title property.
 */
using IxneVia.BL.Interfaces.Enums.Social;
using Ixnevia.Social.Common;
using System.IO;
using Ixnevia.Video;
using Newtonsoft.Json;
using Ixnevia.Social.Common.Share;

namespace Ixnevia.Social.Reddit
{
    public class RedditShareParams : CommonShareParams
    {
        #region C'tor 
        public RedditShareParams()
            : base()
        {
        }

        public RedditShareParams(FileInfo asset, string subreddit, string title, string flairId) : base(asset, title)
        {
            Subreddit = subreddit;
            Title = title;
            FlairId = flairId;
        } 
        #endregion
        
        #region Properties
        public string Title { get; set; }

        public string Subreddit { get; set; }

        public string FlairId { get; set; }
        #endregion
    }
}
