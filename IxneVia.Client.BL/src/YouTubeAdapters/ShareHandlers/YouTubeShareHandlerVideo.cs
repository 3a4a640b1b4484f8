/*
 * Uploads one video to YouTube as a share operation: Perform runs the base step, trims the video
 * when the params ask for it, rejects files over the size limit, posts through YouTubeApi and
 * records the returned URL. Trimming swaps the held params for a copy that points at the trimmed
 * file and has no trimming set, and it flags the handler as trimmed. CleanUpAssets deletes that
 * generated file once the share is done, and it leaves an untrimmed source file alone.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using IxneVia.Client.BL.SocialAdapters.Common;
using IxneVia.Client.BL.SocialAdapters.Common.Share;
using IxneVia.Client.BL.YouTubeAdapters.Api;

namespace IxneVia.Client.BL.YouTubeAdapters.ShareHandlers
{
    public class YouTubeShareHandlerVideo : ShareHandlerBase
    {
        protected YouTubeApi _youTubeApi;
        protected YouTubeShareParams _shareParams;

        /// <summary>
        /// Set once TrimVideo has replaced the asset with a generated file; CleanUpAssets checks it
        /// so the user's original file is never deleted.
        /// </summary>
        protected bool _trimmed = false;
        /// <summary>
        /// Stays null until a post succeeds, and stays null if the returned string can't be parsed
        /// as a URI.
        /// </summary>
        public Uri SuccessfulYouTubeShareUri { get; private set; }


        //YouTube allows a maximum file size of 128GB
        //source https://support.google.com/youtube/answer/2814207?hl=en-GB
        private const ulong kFileSizeByteLimit = 128L * 1024 * 1024 * 1024;

        public YouTubeShareHandlerVideo(YouTubeApi youTubeApi, YouTubeShareParams shareParams)
        {
            _shareParams = shareParams;
            _youTubeApi = youTubeApi;
        }

        public bool Trimmed { get { return _trimmed; } }
        public YouTubeShareParams ShareParams { get { return _shareParams; } }

        /// <summary>
        /// Starts the process to asynchronously share.
        /// Default will be calling each operation (method) by order,
        /// returning as soon as a false is returned (with an error set).
        /// </summary>
        public async override Task<bool> Perform()
        {
            await base.Perform();

            // Trim video if needed
            if (!await TrimVideo())
            {
                SetLastError(ApiStatus.Error.FailedToTrimVideo, "");
                return false;
            }

            // Validate file size
            if ((ulong)_shareParams.Asset.Length > kFileSizeByteLimit)
            {
                // Length is cast to ulong and compared with 128 GiB, which is 137,438,953,472
                // bytes; a file of exactly that size still passes.
                _logger.LogError("Failed to share image to YouTube - ExceedsMaxSize");
                SetLastError(ApiStatus.Error.ExceedsMaxSize, "");
                return false;
            }

            var response = await _youTubeApi.PostVideo(_shareParams);
            // The response pairs a status (Key) with the uploaded video's URL string (Value); on
            // failure the status's error code becomes the handler's last error.
            if (!response.Key.Success)
            {
                _logger.LogError("Failed to upload video to YouTube: " + _shareParams.Asset.FullName);
                SetLastError(response.Key.ErrorCode, "");
                return false;
            }

            SetSuccessfulUrl(response.Value);

            return response.Key.Success;
        }

        private void SetSuccessfulUrl(string url)
        {
            // Cleared first so a failed parse can't leave a URL from an earlier Perform call; the
            // Uri constructor throws on null or malformed input, and that is logged instead of
            // failing the share.
            SuccessfulYouTubeShareUri = null;
            try
            {
                SuccessfulYouTubeShareUri = new Uri(url);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to create a url for the shared media", e);
            }
        }

        /// <summary>
        /// Does any trimming to the cloned video required.
        /// </summary>
        private async Task<bool> TrimVideo()
        {
            // After one successful trim the held params carry no trimming, so a retried Perform
            // passes straight through here and reuses the trimmed file.
            if (_shareParams.Trimming == null)
            {
                // No trimming is required, return success
                return true;
            }

            FileInfo res = null;

            res = await VideoUtils.TrimVideo(_shareParams.Asset, _shareParams.Trimming);
            if (res == null)
            {
                return false;
            }

            // Copies every field except Trimming, which becomes null, and points Asset at the
            // trimmed file.
            _shareParams = new YouTubeShareParams(res, _shareParams.Title, _shareParams.Description, _shareParams.Privacy, null, _shareParams.GameClassId, _shareParams.Tags, _shareParams.Metadata);
            _trimmed = true;
            return true;
        }

        public void CleanUpAssets()
        {
            if (!_trimmed)
            {
                return;
            }

            try
            {
                // Only the trimmed copy is deleted; a failed delete is logged and not reported to
                // the caller.
                _shareParams.Asset.Delete();
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to delete trimmed video: " + _shareParams.Asset.FullName, e);
            }
        }
    }
}
