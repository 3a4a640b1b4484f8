/*
 * Shares a video to Reddit as a link post that points to a generated share page. Perform trims the
 * asset when trimming is requested and uploads the file with ChunkedUploader to get a media URL.
 * It then asks VideoPageApi for a share page built from that URL and the game metadata, and
 * submits the page as a link post. The media URL, the page URL and the trimmed flag are kept in
 * fields, and each step is skipped once its result exists, so a repeated Perform on the same
 * instance resumes at the first missing result. CleanUpAssets deletes the trimmed file, which
 * replaces the original asset in the parameters.
 */
using Ixnevia.Social.Common;
using Ixnevia.Social.Common.Video;
using Ixnevia.Social.Reddit.Api;
using Ixnevia.Video;
using IxneVia.Client.CommonUtils.Web;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Ixnevia.Social.Reddit.ShareHandlers
{
    public class RedditShareHandlerVideo : RedditShareHandlerBase
    {
        /// <summary>
        /// The same provider name goes to both the uploader and the share page request.
        /// </summary>
        private const string kRedditProvider = "reddit";

		protected string _mediaUrl;
		protected string _sharePageUrl;
		protected bool _trimmed;

		private readonly IVideoService _videoService;

        public RedditShareHandlerVideo(RedditApi redditApi, RedditShareParams shareParams, IVideoService videoService) : base(redditApi, shareParams)
        {
            _shareParams = shareParams;
            _redditApi = redditApi;
            // With a null service, the shared provider instance is used.
            _videoService = videoService ?? VideoServiceProvider.Instance.Service;
            _mediaType = IxneVia.BL.Interfaces.Enums.Social.ShareMediaType.Video;
		}

        public bool Trimmed => _trimmed;

        public override async Task<bool> Perform(CancellationToken? token = null)
        {
            await base.Perform();

            try
            {
                // The trim-started progress at 0 is reported even when no trimming is requested.
                InvokeOnProgress(IxneVia.BL.Interfaces.Enums.Social.ShareState.trimStarted, 0);

                // Trimming the video 
                if (!await TrimVideo())
                {
                    SetLastError(ApiStatus.Error.FailedToTrimVideo);
                    return false;
                }

                // A cancellation throws here, is caught by the outer catch and is reported as
                // UnknownError with a false result.
                token?.ThrowIfCancellationRequested();

                if (string.IsNullOrEmpty(_mediaUrl))
                {
                    var chunkedUploader = new ChunkedUploader(new ChunkedUploader.Parameters(kRedditProvider, ShareParams.Asset));
                    try
                    {
                        _mediaUrl = await chunkedUploader.UploadFileAsync(token, Uploader_OnProgress);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    
                    if (string.IsNullOrEmpty(_mediaUrl))
                    {
                        SetLastError(ApiStatus.Error.ChunkedUploader);
                        return false;
                    }
                }

                if (string.IsNullOrEmpty(_sharePageUrl))
                {
                    _sharePageUrl = await GenerateSharePageUrl(ShareParams, _mediaUrl, _retryCount);
                }

                token?.ThrowIfCancellationRequested();

                if (string.IsNullOrEmpty(_sharePageUrl))
                {
                    SetLastError(ApiStatus.Error.GenerateShareUrl);
                    return false;
                }
                
                // Reddit receives the share page URL, not the uploaded media URL.
                var submit = await _redditApi.SubmitLinkPost(ShareParams, _sharePageUrl);

                if (!submit.Key.Success)
                {
                    _logger.LogError("Failed to upload video to Reddit: " + _shareParams.Asset.FullName);
                    SetLastError(submit.Key.ErrorCode, submit.Value);
                    return false;
                }

                SetSuccessfulUrl(submit.Value);
                InvokeOnProgress(IxneVia.BL.Interfaces.Enums.Social.ShareState.Success, 100);
                return submit.Key.Success;
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to share video", ex);
                SetLastError(ApiStatus.Error.UnknownError);
            }

            return false;
        }

        private async Task<bool> TrimVideo()
        {
            // Sharing with no trim range, or with a file that is already trimmed, goes ahead
            // unchanged.
            if (_shareParams.Trimming == null || _trimmed)
            {
                return true;
            }

            var newAsset = await _videoService.TrimVideo(_shareParams.Asset, _shareParams.Trimming);

            if (newAsset == null)
            {
                return false;
            }

            // The trimmed file replaces the asset, so the upload sends it and CleanUpAssets later
            // deletes it; the original file is left alone.
            _shareParams.Asset = newAsset;
            _trimmed = true;

            return true;
        }

        private async Task<string> GenerateSharePageUrl(RedditShareParams shareParams, string mediaUrl, int retryCount)
        {
            var urlParams = new GenerateUrlParams()
            {
                MediaUrl = mediaUrl,
                Provider = kRedditProvider,
                GameClassId = shareParams.GameClassId ?? -1,
                GameTitle = shareParams.GameTitle,
                Events = shareParams.Events,
                Metadata = shareParams.Metadata
            };
            var url = await VideoPageApi.GenerateUrl(urlParams);
            if (!string.IsNullOrEmpty(url))
            {
                _logger.LogInfo("Got a Share Page url = {0}", url);
                // Only spaces are changed, so "my clip" becomes "my+clip".
                url = url.Replace(' ', '+'); // otherwise it's not a valid url for reddit
                return url;
            }
            else
            {
                _logger.LogError("Failed to generate video page url");
            }

            return null;
        }

        public override void CleanUpAssets()
        {
            // An untrimmed asset is the caller's original file, so it is never deleted.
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
                // A failed delete is logged and not rethrown.
                _logger.LogErrorEx($"Failed to delete trimmed video: {_shareParams.Asset.FullName}", ex);
            }
        }
	}
}
