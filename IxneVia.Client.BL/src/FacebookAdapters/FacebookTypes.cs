using System;

namespace IxneVia.Client.BL.FacebookAdapters
{
    //Facebook Feed Types
    public enum eFacebookFeedTypes : int
    {
        /// <summary>
        /// No Type
        /// </summary>
        none = 0, //00
        /// <summary>
        /// Status update
        /// </summary>
        StatusUpdate = 46, //00101110
        /// <summary>
        /// Post on group. MAYBE NEED TO BE CHECKED
        /// </summary>
        PostOnGroup_MAYBE_NEED_TO_BE_CHECKED = 54, //00110110
        /// <summary>
        /// Wall To Wall
        /// </summary>
        WallToWall = 56, //00111000
        /// <summary>
        /// Note
        /// </summary>
        Note = 66, //01000010
        /// <summary>
        /// Link
        /// </summary>
        Link = 80, //01010000
        /// <summary>
        /// Video
        /// </summary>
        Video = 128, //10000000

        /// <summary>
        /// Also Video
        /// </summary>
        AlsoVideo = 137, //10001001

        /// <summary>
        /// Application
        /// </summary>
        Application = 237, //11101101

        /// <summary>
        /// Photo
        /// </summary>
        Photo = 247, //11110111
    }

    /// <summary>
    /// Idle is the first member and therefore the default. Values here are implicit by position,
    /// unlike eFacebookFeedTypes, whose explicit type codes must stay as written.
    /// </summary>
    public enum eFeedsRetreivalStatus
    {
        Idle,
        RetreivingFeeds,
        ConnectionLost,
        // The names the Facebook window's view model uses for the same states.
        RetreivingFacebookFeeds = RetreivingFeeds,
        Failed = ConnectionLost,
    }
}
