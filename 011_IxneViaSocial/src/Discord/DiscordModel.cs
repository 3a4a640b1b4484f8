using Ixnevia.Social.Common.Login;
using Ixnevia.Social.Common.Management;

namespace Ixnevia.Social.Discord
{
    /// <summary>
    /// Uses the base social model unchanged.
    /// </summary>
    public class DiscordModel : SocialModel
    {
        public DiscordModel()
            : base()
        { 
        }
    }
}
