using IxneVia.Client.BL.Entities;
using IxneVia.Client.BL.TwitterAdapters.API;
using IxneVia.Client.BL.TwitterAdapters.API.Enums;
using IxneVia.Client.BL.TwitterAdapters.Enums;
using IxneVia.Client.LoginMethodsAPI.LoginMethods;

namespace Ixnevia.Social.Twitter
{
    /// <summary>
    /// Marker type for Twitter that adds nothing to the shared social model.
    /// </summary>
    public class TwitterModel : Ixnevia.Social.Common.Login.SocialModel
    {
    }
}
