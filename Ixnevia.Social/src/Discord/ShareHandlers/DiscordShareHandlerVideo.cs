using System;
using System.Threading;
using System.Threading.Tasks;
using Ixnevia.Social.Common;
using Ixnevia.Social.Common.Video;
using Ixnevia.Social.Discord.Api;
using Ixnevia.Video;
using IxneVia.BL.Interfaces.Enums.Social;

namespace Ixnevia.Social.Discord.ShareHandlers
{
    /// <summary>
    /// Trims the video when asked, uploads it, makes its video page and posts the page's link with
    /// the text. A retry resumes after the last step that succeeded.
    /// </summary>
    public class DiscordShareHandlerVideo : DiscordShareHandlerBase
    {
        private const string kDiscordProvider = "discord";

        private readonly IVideoService _videoService;
        private string _mediaUrl;
        private string _sharePageUrl;
        private bool _trimmed;

        public DiscordShareHandlerVideo(DiscordApi discordApi, DiscordShareParams shareParams, IVideoService videoService) : base(discordApi, shareParams)
        {
            _mediaType = ShareMediaType.Video;
            _videoService = videoService ?? VideoServiceProvider.Instance.Service;
        }

        public bool Trimmed => _trimmed;

        public override async Task<bool> Perform(CancellationToken? token = null)
        {
            await base.Perform();

            if (ShareParams.Trimming != null && !_trimmed)
            {
                var trimmed = await _videoService.TrimVideo(ShareParams.Asset, ShareParams.Trimming);
                if (trimmed == null)
                {
                    SetLastError(ApiStatus.Error.FailedToTrimVideo);
                    return false;
                }
                ShareParams.Asset = trimmed;
                _trimmed = true;
            }

            if (string.IsNullOrEmpty(_mediaUrl))
            {
                _mediaUrl = await new ChunkedUploader(new ChunkedUploader.Parameters(kDiscordProvider, ShareParams.Asset))
                    .UploadFileAsync(token, Uploader_OnProgress);
                if (string.IsNullOrEmpty(_mediaUrl))
                {
                    SetLastError(ApiStatus.Error.ChunkedUploader);
                    return false;
                }
            }

            token?.ThrowIfCancellationRequested();

            if (string.IsNullOrEmpty(_sharePageUrl))
            {
                _sharePageUrl = await VideoPageApi.GenerateUrl(new GenerateUrlParams
                {
                    MediaUrl = _mediaUrl,
                    Provider = kDiscordProvider,
                    GameClassId = ShareParams.GameClassId ?? -1,
                    GameTitle = ShareParams.GameTitle,
                    Events = ShareParams.Events,
                    Metadata = ShareParams.Metadata
                });
                if (string.IsNullOrEmpty(_sharePageUrl))
                {
                    SetLastError(ApiStatus.Error.GenerateShareUrl);
                    return false;
                }
            }

            var response = await _discordApi.SendMessageAsync(ShareParams.ChannelId, (ShareParams.Content ?? string.Empty) + "\n" + _sharePageUrl);
            if (!response.Key.Success)
            {
                SetLastError(response.Key.ErrorCode);
                return false;
            }

            SetSuccessfulUrl(response.Value.ChannelUrl);
            return true;
        }

        public override void CleanUpAssets()
        {
            if (!_trimmed)
            {
                return;
            }
            try
            {
                ShareParams.Asset.Delete();
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("", ex);
            }
        }
    }
}
