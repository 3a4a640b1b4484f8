/*
 * A Discord-specific model type that only calls the parameterless SocialModel base constructor and
 * adds no members of its own.
 */
using Ixnevia.Social.Common.Login;

namespace Ixnevia.Social.Discord
{
    public class DiscordModel : SocialModel
    {
        public DiscordModel()
            : base()
        { 
        }
    }
}
