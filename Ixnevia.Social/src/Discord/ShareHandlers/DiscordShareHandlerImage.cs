using System.Threading;
using System.Threading.Tasks;
using Ixnevia.Social.Common;
using Ixnevia.Social.Discord.Api;
using IxneVia.BL.Interfaces.Enums.Social;

namespace Ixnevia.Social.Discord.ShareHandlers
{
    /// <summary>
    /// Sends the image itself, with the text, to the channel.
    /// </summary>
    public class DiscordShareHandlerImage : DiscordShareHandlerBase
    {
        private const long kMaxDiscordImageFileBytes = 8 * 1024 * 1024;

        public DiscordShareHandlerImage(DiscordApi discordApi, DiscordShareParams shareParams) : base(discordApi, shareParams)
        {
            _mediaType = ShareMediaType.Image;
        }

        public override async Task<bool> Perform(CancellationToken? token = null)
        {
            await base.Perform();

            if (ShareParams.Asset.Length > kMaxDiscordImageFileBytes)
            {
                SetLastError(ApiStatus.Error.ExceedsMaxSize);
                return false;
            }

            var response = await _discordApi.SendFileAsync(ShareParams.Asset, ShareParams.ChannelId, ShareParams.Content);
            if (!response.Key.Success)
            {
                SetLastError(response.Key.ErrorCode);
                return false;
            }

            SetSuccessfulUrl(response.Value.ChannelUrl);
            return true;
        }
    }
}
