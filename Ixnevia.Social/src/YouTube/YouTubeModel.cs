/*
 * Adds nothing to SocialModel and only gives the YouTube service its own model type.
 */
namespace Ixnevia.Social.YouTube
{
    using Newtonsoft.Json;
    using Ixnevia.Social.Common.Login;
    using Ixnevia.Social.Common.Share;

    public class YouTubeModel : SocialModel
    {
    }
}
