using IxneVia.Client.BL.DiscordAdapters.Api;
using IxneVia.Client.BL.SocialAdapters.Common;
using IxneVia.BL.Interfaces.Enums.Social;
using System.Threading.Tasks;

namespace IxneVia.Client.BL.DiscordAdapters.ShareHandlers
{
    /// <summary>
    /// Posts the image file directly as an attachment, with the share content as its text.
    /// </summary>
    public class DiscordShareHandlerImage : DiscordShareHandlerBase
    {
        /// <summary>
        /// 8388608 = 8 * 1024 * 1024 bytes. A file of exactly this size is still sent.
        /// </summary>
        const long kMaxDiscordImageFileBytes = 8388608; // 8 MB

        public DiscordShareHandlerImage(DiscordApi discordApi, DiscordShareParams shareParams)
            : base(discordApi, shareParams)
        {
            _mediaType = ShareMediaType.Image;
        }

        public override async Task<bool> Perform()
        {
            await base.Perform();

            if (_shareParams.Asset.Length > kMaxDiscordImageFileBytes)
            {
                _logger.LogError("Failed to share image to Discord - ExceedsMaxSize");
                this.SetLastError(ApiStatus.Error.ExceedsMaxSize);
                return false;
            }

            var response = await _discordApi.SendFileAsync(_shareParams.Asset, _shareParams.ChannelId, _shareParams.Content);
            if (!response.Key.Success)
            {
                this.SetLastError(response.Key.ErrorCode);
                return false;
            }

            this.SetSuccessfulUrl(response.Value.ChannelUrl);
            return true;
        }
    }
}
