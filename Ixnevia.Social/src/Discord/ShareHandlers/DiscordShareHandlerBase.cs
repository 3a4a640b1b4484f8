using System;
using Ixnevia.Social.Common.Share;
using Ixnevia.Social.Discord.Api;

namespace Ixnevia.Social.Discord.ShareHandlers
{
    public abstract class DiscordShareHandlerBase : ShareHandlerBase
    {
        protected readonly DiscordApi _discordApi;

        protected DiscordShareHandlerBase(DiscordApi discordApi, DiscordShareParams shareParams)
        {
            _discordApi = discordApi;
            _shareParams = shareParams;
        }

        public DiscordShareParams ShareParams => _shareParams as DiscordShareParams;

        public Uri SuccessfulDiscordShareUri { get; private set; }

        protected void SetSuccessfulUrl(string url)
        {
            SuccessfulDiscordShareUri = null;
            try
            {
                SuccessfulDiscordShareUri = new Uri(url);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to create a url for the shared media", ex);
            }
        }

        public virtual void CleanUpAssets()
        {
        }
    }
}
