
/*
 * Declares a Twitter model that adds nothing to the shared social login model.
 */
namespace Ixnevia.Social.Twitter
{
    public class TwitterModel : Ixnevia.Social.Common.Login.SocialModel
    {
    }
}
