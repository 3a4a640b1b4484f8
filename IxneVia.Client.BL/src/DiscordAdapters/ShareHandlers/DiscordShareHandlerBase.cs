using IxneVia.Client.BL.DiscordAdapters.Api;
using IxneVia.Client.BL.SocialAdapters.Common;
using IxneVia.Client.BL.SocialAdapters.Common.Share;
using System;

namespace IxneVia.Client.BL.DiscordAdapters.ShareHandlers
{
    /// <summary>
    /// Base for one share attempt; a single instance is reused across retries, so the state it
    /// keeps carries over between attempts.
    /// </summary>
    public abstract class DiscordShareHandlerBase : ShareHandlerBase
    {
        protected DiscordApi _discordApi;
        protected DiscordShareParams _shareParams;


        public DiscordShareHandlerBase(DiscordApi discordApi, DiscordShareParams shareParams)
        {
            _discordApi = discordApi;
            _shareParams = shareParams;
        }

        public DiscordShareParams ShareParams => this._shareParams;

        public Uri SuccessfulDiscordShareUri { get; private set; }

        protected void SetSuccessfulUrl(string url)
        {
            // Cleared first, so a malformed URL leaves null rather than a value from an earlier
            // attempt.
            this.SuccessfulDiscordShareUri = null;
            try
            {
                this.SuccessfulDiscordShareUri = new Uri(url);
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
