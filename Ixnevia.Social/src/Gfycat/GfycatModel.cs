/*
 * Gfycat account model; it adds nothing to the shared social model.
 */
using Ixnevia.Social.Common.Login;

namespace Ixnevia.Social.Gfycat
{
    public class GfycatModel : SocialModel
    {
    }
}
