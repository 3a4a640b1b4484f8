/*
 * Shares one video file to Twitter after preparing it. Perform trims the clip when trimming is
 * requested, checks duration and codec, downscales frames taller than 720 pixels and enforces the
 * 512 MiB size limit. It then uploads with progress reporting, posts the status and stores the
 * tweet URL. Trimming and downscaling replace the asset with a new file and set flags, so
 * CleanUpAssets and TwitterService can later delete that temporary file while leaving the user's
 * original alone. The flags and the uploaded media object stay on the handler, so a retry skips
 * steps that are already done. Any exception inside Perform, including a cancellation thrown by
 * the token checks, ends as UnknownError and false.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixnevia.Social.Twitter.Api;
using Ixnevia.Social.Common;
using Ixnevia.Social.Common.Share;
using IxneVia.BL.Interfaces.Enums.Social;
using Ixnevia.Video;
using Tweetinvi;
using Tweetinvi.Models;

namespace Ixnevia.Social.Twitter.ShareHandlers
{
    public class TwitterShareHandlerVideo : TwitterShareHandlerBase
    {
        /// <summary>
        /// TimeSpan(hours, minutes, seconds), so the limit is 2 minutes 20 seconds.
        /// ValidateVideoInfo compares the probed length against it.
        /// </summary>
        TimeSpan kMaxVideoLength = new TimeSpan(0, 2, 20); // Max 2:20 second video, https://dev.twitter.com/rest/reference/post/media/upload-chunked

        // https://support.twitter.com/articles/20156423-using-images-in-tweets
        const Int64 kMaxVideoFileBytes = 512 * 1024 * 1024;
        /// <summary>
        /// Frames taller than this are copied at this height by DownscaleVideo, so a 1080-high
        /// video becomes 720 high.
        /// </summary>
        const int kMaxVideoFileFrameHeight = 720;

        protected IMedia _mediaObject = null;
        /// <summary>
        /// Set once TrimVideo has replaced the asset. It stops a retry from trimming again and
        /// marks the asset as a temporary file to delete.
        /// </summary>
        protected bool _trimmed = false;
        /// <summary>
        /// Set once DownscaleVideo has swapped in the downscaled copy. It also marks the asset as a
        /// temporary file to delete.
        /// </summary>
        protected bool _downscaled = false;

        private readonly IVideoService _videoService;

        public TwitterShareHandlerVideo(IVideoService videoService, TwitterApi twitterApi, TwitterShareParams shareParams)
            : base(twitterApi, shareParams)
        {
            // Uses the shared provider's service when none is injected.
            _videoService
                = videoService
                ?? VideoServiceProvider.Instance.Service;

            _mediaType = ShareMediaType.Video;
        }

        public bool Trimmed { get { return _trimmed; } }

        public bool Downscaled { get { return _downscaled; } }

        public async override Task<bool> Perform(CancellationToken? token = null)
        {
            await base.Perform();

            try
            {
                InvokeOnProgress(ShareState.PreparingShare, 0);

                // Trimming runs before the video file object is created, so the duration check and
                // the downscaling see the trimmed clip rather than the original.
                if (!await TrimVideo())
                {
                    SetLastError(ApiStatus.Error.FailedToTrimVideo);
                    return false;
                }

                var video = _videoService.CreateVideoFile(_shareParams.Asset);

                if (video == null)
                {
                    SetLastError(ApiStatus.Error.UnknownError);
                    return false;
                }

                // ValidateVideoInfo records its own error code, so none is set here.
                if (!await ValidateVideoInfo(video))
                    return false;

                if (token.HasValue)
                    token.Value.ThrowIfCancellationRequested();

                // DownscaleVideo may replace _shareParams, so from here on Asset refers to the
                // downscaled file.
                if (!await DownscaleVideo(video))
                {
                    SetLastError(ApiStatus.Error.FailedToDownscaleVideo);
                    return false;
                }

                // The length checked here is that of the asset left after trimming and
                // downscaling, against 512 * 1024 * 1024 = 536,870,912 bytes.
                if (_shareParams.Asset.Length > kMaxVideoFileBytes)
                {
                    _logger.LogError("Failed to share video to Twitter - ExceedsMaxSize");
                    SetLastError(ApiStatus.Error.ExceedsMaxSize);
                    return false;
                }

                if (_mediaObject == null || !_mediaObject.HasBeenUploaded)
                {
                    // Upload progress is reported through InvokeOnProgress, and the token is
                    // passed along to the upload.
                    _mediaObject = await _twitterApi.UploadVideo(_shareParams.Asset,InvokeOnProgress, token);
                    if (_mediaObject == null || !_mediaObject.HasBeenUploaded)
                    {
                        _logger.LogError("Failed to upload video to Twitter: " + _shareParams.Asset.FullName);
                        SetLastError(ApiStatus.Error.ChunkedUploader);
                        return false;
                    }
                }

                if (token.HasValue)
                    token.Value.ThrowIfCancellationRequested();

                var twitterShareData = await _twitterApi.PostStatus(_shareParams.Content, _mediaObject);

                if (!twitterShareData.Key.Success)
                {
                    _logger.LogError("Failed to share an video tweet: " + _shareParams.Asset.FullName);
                    SetLastError(twitterShareData.Key.ErrorCode);
                    return false;
                }

                SetSuccessfulUrl(twitterShareData.Value);

                InvokeOnProgress(ShareState.Uploaded, 100);

                return twitterShareData.Key.Success;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to share video", e);
                SetLastError(ApiStatus.Error.UnknownError);
                return false;
            }
        }

        /// <summary>
        /// Deletes the asset only when this handler produced it by trimming or downscaling, never
        /// the file the caller supplied.
        /// </summary>
        public override void CleanUpAssets()
        {
            base.CleanUpAssets();

            if (!_trimmed && !_downscaled)
                return;

            DeleteAsset();
        }

        private void DeleteAsset()
        {
            try
            {
                _shareParams.Asset.Delete();
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to delete trimmed video: " + _shareParams.Asset.FullName, e);
            }
        }

        private async Task<bool> ValidateVideoInfo(VideoFile video)
        {
            var videoInfo = await video.GenerateVideoInfo();

            if (videoInfo == null)
                _logger.LogError("Failed to generate video file info");

            // When no info could be generated, both null-conditional comparisons are false, so the
            // video passes both checks and only the log records the gap.
            if (videoInfo?.Length > kMaxVideoLength)
            {
                SetLastError(ApiStatus.Error.VideoExceedsMaxDuration);
                return false;
            }

            // An exact, case-sensitive match against the lowercase codec name.
            if (videoInfo?.CodecName == "hevc")
            {
                SetLastError(ApiStatus.Error.UnsupportedVideoEncoding,"HEVC Codec not supported by Twitter");
                return false;
            }

            return true;
        }

        private async Task<bool> TrimVideo()
        {
            // Nothing to do when no trimming is requested or the clip is already trimmed.
            // Returning true lets a retry go straight on.
            if (_shareParams.Trimming == null || _trimmed)
                return true;

            var videoTrimmed = await _videoService.TrimVideo(ShareParams.Asset, ShareParams.Trimming);

            if (videoTrimmed == null)
                return false;

            // Sets Asset on the params object itself, which is the same object the caller passed
            // in.
            _shareParams.Asset = videoTrimmed;
            _trimmed           = true;

            return true;
        }

        private async Task<bool> DownscaleVideo(VideoFile video)
        {
            // Missing resolution info is logged but not treated as a failure, so the video goes on
            // at its current size.
            if (video.Information == null)
            {
                _logger.LogError("Unknown video resolution, information missing");
                return true;
            }

            // A video exactly 720 high is left as is; only taller ones are copied.
            if (video.Information.ResolutionHeight <= kMaxVideoFileFrameHeight)
                return true;

            var downScaledVideo = await video.CopyWithNewResolution(kMaxVideoFileFrameHeight);

            if (downScaledVideo == null)
                return false;

            // The trimmed file is superseded by the downscaled copy, so it is deleted now.
            // CleanUpAssets later removes only the copy.
            if (_trimmed)
                DeleteAsset();

            // Unlike trimming, this builds a new params object around the downscaled file and
            // copies the listed fields across. The caller's object keeps pointing at the earlier
            // file.
            _shareParams = new TwitterShareParams(downScaledVideo, _shareParams.Content)
            {
                Trimming          = _shareParams.Trimming,
                GameClassId       = _shareParams.GameClassId,
                Events            = _shareParams.Events,
                Metadata          = _shareParams.Metadata,
                Callbacks         = _shareParams.Callbacks,
                ID                = _shareParams.ID,
                GameTitle         = _shareParams.GameTitle,
                RequestingAppUID  = _shareParams.RequestingAppUID
            };

            _downscaled = true;

            return true;
        }
    }
}
