/*
 * Uploads one video asset to YouTube. Perform runs the base step, trims the asset through the
 * video service if a range is set, checks the size limit and then posts through the API, recording
 * the returned URL. Trimming swaps the share params' asset for the trimmed copy and sets a flag.
 * TrimVideo reads that flag to skip trimming on a later call, and CleanUpAssets reads it to delete
 * only that copy.
 */
namespace Ixnevia.Social.YouTube.ShareHandlers
{
    using IxneVia.BL.Interfaces.Enums.Social;
    using IxneVia.Client.CommonUtils.SharedFramework;
    using IxneVia.Client.CommonUtils.Utils;
    using Ixnevia.Social.Common;
    using Ixnevia.Social.Common.Share;
    using Ixnevia.Social.YouTube.Api;
    using Ixnevia.Social.YouTube;
    using System;
    using System.Threading.Tasks;
    using System.Threading;
    using Ixnevia.Video;

    public class YouTubeShareHandlerVideo : ShareHandlerBase
    {
        protected YouTubeApi _youTubeApi;
        /// <summary>
        /// Stays true once set, so a repeated Perform reuses the trimmed asset instead of trimming
        /// again.
        /// </summary>
        protected bool _trimmed = false;

        private readonly IVideoService _videoService;
        /// <summary>
        /// The limit is 128 × 1024³ bytes, which is 137,438,953,472 bytes.
        /// </summary>
        private const ulong kFileSizeByteLimit = 128ul * 1024ul * 1024ul * 1024ul; //128GB

        public YouTubeShareHandlerVideo(YouTubeApi youTubeApi, YouTubeShareParams shareParams, IVideoService videoService = null)
        {
            _shareParams = shareParams;
            _youTubeApi = youTubeApi;
            // With no injected service, the shared provider's service is used.
            _videoService = videoService ?? VideoServiceProvider.Instance.Service;
        }

        public bool Trimmed => _trimmed;

        /// <summary>
        /// Casts the base field back to its YouTube type, which the constructor stored there.
        /// </summary>
        public YouTubeShareParams ShareParams => _shareParams as YouTubeShareParams;

        public Uri SuccessfulYouTubeShareUri { get; private set; }

        public override async Task<bool> Perform(System.Threading.CancellationToken? token = null)
        {
            // The base step runs first. The token is not passed to it.
            await base.Perform();
            var succeeded = false;
            try
            {
                if(!await TrimVideo())
                {
                    SetLastError(ApiStatus.Error.FailedToTrimVideo);
                    return false;
                }

                // The size is checked after trimming, so a clip over the limit can still pass once
                // trimmed.
                if ((ulong)_shareParams.Asset.Length > kFileSizeByteLimit)
                {
                    _logger.LogError("Failed to share image to YouTube - ExceedsMaxSize");
                    SetLastError(ApiStatus.Error.ExceedsMaxSize);
                    return false;
                }
                // Key carries the status, and Value carries the URL string later parsed by
                // SetSuccessfulUrl.
                var response = await _youTubeApi.PostVideo(ShareParams, InvokeOnProgress, token);
                if (!response.Key.Success)
                {
                    _logger.LogError("Failed to upload video to YouTube: " + ShareParams.Asset.FullName);
                    SetLastError(response.Key.ErrorCode);
                    return false;
                }

                SetSuccessfulUrl(response.Value);
                // Always true at this point, because a failed response returned above.
                succeeded = response.Key.Success;
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation reaches the caller instead of falling into the general handler
                // below, which would turn it into UnknownError and a false result.
                throw ex;
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to share video", ex);
                SetLastError(ApiStatus.Error.UnknownError);
            }
            return succeeded;
        }

        private void SetSuccessfulUrl(string url)
        {
            // Cleared first so a URL that fails to parse leaves null, not the URI of an earlier
            // share.
            SuccessfulYouTubeShareUri = null;
            try
            {
                SuccessfulYouTubeShareUri = new Uri(url);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to create a url for the shared media", ex);
            }
        }

        private async Task<bool> TrimVideo()
        {
            // With no trim range set, the original file is uploaded unchanged.
            if(ShareParams.Trimming == null || _trimmed)
            {
                return true;
            }
            // A null result from the video service counts as a failed trim, which Perform reports
            // as FailedToTrimVideo.
            var asset = await _videoService.TrimVideo(ShareParams.Asset, ShareParams.Trimming);
            if (asset == null)
            {
                return false;
            }
            // The share asset is replaced by the trimmed copy, and the flag marks that copy for
            // later deletion.
            _shareParams.Asset = asset;
            _trimmed = true;
            return true;
        }

        public void CleanUpAssets()
        {
            if (!_trimmed)
                return;
            try
            {
                // Only reached for a trimmed copy, so the user's original file is not deleted
                // here. A failed delete is logged and not rethrown.
                ShareParams.Asset.Delete();
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx($"Failed to delete trimmed video: " + ShareParams.Asset.FullName, ex);
            }
        }
    }
}
