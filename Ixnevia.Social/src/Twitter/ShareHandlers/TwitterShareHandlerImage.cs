/*
 * Shares one image file to Twitter. Perform rejects files over 5 MiB and uploads the image unless
 * an earlier attempt on this handler already uploaded it. It then posts a status with the content
 * text and the media, and stores the tweet URL. On any failure it logs, records an error code and
 * returns false.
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
    public class TwitterShareHandlerImage : TwitterShareHandlerBase
    {
        // https://support.twitter.com/articles/20156423-using-images-in-tweets
        const Int64 kMaxTwitterImageFileBytes = 5 * 1024 * 1024;

        /// <summary>
        /// Kept across calls, so a retry of the same handler reuses media that was already uploaded
        /// and only repeats the post.
        /// </summary>
        protected IMedia _mediaObject = null;

        public TwitterShareHandlerImage(TwitterApi twitterApi, TwitterShareParams shareParams) : base(twitterApi, shareParams)
        {
            _mediaType = ShareMediaType.Image;
        }

        public async override Task<bool> Perform(CancellationToken? token = null)
        {
            await base.Perform();

            // The limit is 5 * 1024 * 1024 = 5,242,880 bytes. A 6,000,000-byte file fails with
            // ExceedsMaxSize before anything is uploaded.
            if (_shareParams.Asset.Length > kMaxTwitterImageFileBytes)
            {
                _logger.LogError("Failed to share image to Twitter - ExceedsMaxSize");
                SetLastError(ApiStatus.Error.ExceedsMaxSize);
                return false;
            }

            if (_mediaObject == null || !_mediaObject.HasBeenUploaded)
            {
                _mediaObject = await _twitterApi.UploadImage(_shareParams.Asset);
                if (_mediaObject == null || !_mediaObject.HasBeenUploaded)
                {
                    _logger.LogError("Failed to upload image to Twitter: " + _shareParams.Asset.FullName);
                    SetLastError(ApiStatus.Error.ChunkedUploader);
                    return false;
                }
            }

            // PostStatus returns a pair: Key holds the success flag and error code, and Value
            // holds the tweet URL string passed to SetSuccessfulUrl.
            var twitterShareData = await _twitterApi.PostStatus(_shareParams.Content, _mediaObject);

            if (!twitterShareData.Key.Success)
            {
                _logger.LogError("Failed to share an image tweet: " + _shareParams.Asset.FullName);
                SetLastError(twitterShareData.Key.ErrorCode);
                return false;
            }

            SetSuccessfulUrl(twitterShareData.Value);

            return twitterShareData.Key.Success;
        }
    }
}
