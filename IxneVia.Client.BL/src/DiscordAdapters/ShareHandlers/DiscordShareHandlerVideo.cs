using IxneVia.BL.Interfaces.Enums.Social;
using IxneVia.Client.BL.DiscordAdapters.Api;
using IxneVia.Client.BL.SocialAdapters.Common;
using IxneVia.Client.BL.SocialAdapters.Common.VideoPage;
using IxneVia.Client.BL.Utils.Upload;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace IxneVia.Client.BL.DiscordAdapters.ShareHandlers
{
    /// <summary>
    /// Uploads the video, builds a share page for it, and posts the page link as a message.
    /// </summary>
    public class DiscordShareHandlerVideo : DiscordShareHandlerBase
    {
        private const string kDiscordProvider = "discord";

        protected string _mediaUrl;
        protected string _sharePageUrl;
        protected bool _trimmed;

        public DiscordShareHandlerVideo(DiscordApi discordApi, DiscordShareParams shareParams)
            : base(discordApi, shareParams)
        {
            _mediaType = ShareMediaType.Video;
        }

        public override async Task<bool> Perform()
        {
            // On a retry, trimming runs again against the already trimmed asset while Trimming is
            // still set; the upload URL and page URL are kept from the earlier attempt.
            await base.Perform();

            if (!await TrimVideo())
            {
                this.SetLastError(ApiStatus.Error.FailedToTrimVideo);
                return false;
            }

            if (string.IsNullOrEmpty(_mediaUrl))
            {
                var chunkedUploadParameters = new ChunkedUploader.Parameters(
                    kDiscordProvider, _shareParams.Asset, "owclient", 1048576u);

                _mediaUrl = await new ChunkedUploader(chunkedUploadParameters).UploadFileAsync();

                if (string.IsNullOrEmpty(_mediaUrl))
                {
                    this.SetLastError(ApiStatus.Error.ChunkedUploader);
                    return false;
                }
            }

            if (string.IsNullOrEmpty(_sharePageUrl))
            {
                _sharePageUrl = await GenerateSharePageUrl(_shareParams, _mediaUrl, this._retryCount);                
            }

            if (string.IsNullOrEmpty(_sharePageUrl))
            {
                this.SetLastError(ApiStatus.Error.GenerateShareUrl);
                return false;
            }

            var status = await ShareOnDiscord(_shareParams, _sharePageUrl);
            if (!status.Key.Success)
            {
                this.SetLastError(status.Key.ErrorCode);
                return false;
            }

            this.SetSuccessfulUrl(status.Value.ChannelUrl);
            return status.Key.Success;
        }

        public override void CleanUpAssets()
        {
            base.CleanUpAssets();

            // Only a trimmed copy made by this handler is deleted; the user's original file is
            // never deleted here.
            if (!_trimmed)
            {
                return;
            }

            try
            {
                _shareParams.Asset.Delete();
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("", ex);
            }
        }

        private async Task<bool> TrimVideo()
        {
            if (_shareParams.Trimming == null)
            {
                return true;
            }

            FileInfo trimmedFileInfo = null;
            trimmedFileInfo = await VideoUtils.TrimVideo(this._shareParams.Asset, this._shareParams.Trimming);

            if (trimmedFileInfo == null)
            {
                return false;
            }

            // Trimming is set to null in the new params, so the trimmed file is not trimmed again
            // later.
            this._shareParams = new DiscordShareParams(trimmedFileInfo, _shareParams.ChannelId, _shareParams.Content, null, _shareParams.GameClassId, _shareParams.GameTitle, _shareParams.Events, _shareParams.Metadata);
            _trimmed = true;

            return true;
        }

        private async Task<String> GenerateSharePageUrl(DiscordShareParams shareParams, string mediaUrl, int retryCount)
        {
            var urlParams = new GenerateUrlParams()
            {
                MediaUrl = mediaUrl,
                Provider = kDiscordProvider,
                GameClassId = shareParams.GameClassId ?? -1,
                GameTitle = shareParams.GameTitle,
                Events = shareParams.Events,
                Metadata = shareParams.Metadata,
            };

            var sharePageUrl = await VideoPageApi.GenerateUrl(urlParams);
            
            if (!string.IsNullOrEmpty(sharePageUrl))
            {
                _logger.LogInfo("Got a Share Page url = {0}", sharePageUrl);                
                return sharePageUrl;
            }

            _logger.LogError("Failed to generate video page url");
            return null;

        }

        private async Task<KeyValuePair<ApiStatus, DiscordMessage>> ShareOnDiscord(DiscordShareParams shareParams, string sharePageUrl)
        {
            string contentText = string.Empty;

            if (!string.IsNullOrEmpty(shareParams.Content))
            {
                StringBuilder sb = new StringBuilder(shareParams.Content);
                // Escapes backslashes first so the backslashes added for newlines and quotes are
                // not doubled. Example: a"b becomes a\"b, and a line break becomes \n.
                sb.Replace("\\", "\\\\")
                  .Replace("\n", "\\n")
                  .Replace("\t", "    ")
                  .Replace("\"", "\\\"");

                contentText = sb.ToString();
            }

            // The escaped two-character \n is used as the line break before the page link, even
            // when the content is empty.
            contentText = contentText + "\\n" + sharePageUrl;

            var discordResult = await _discordApi
                .SendMessageAsync(shareParams.ChannelId, contentText);

            return discordResult;
        }
    }
}
