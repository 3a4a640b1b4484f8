/*
 * Shares a video to Reddit as a link post. The clip is optionally trimmed into a new file,
 * uploaded with the chunked uploader and wrapped in a generated share page url, and that page is
 * submitted to the subreddit. _mediaUrl and _sharePageUrl are kept between calls, so a repeated
 * Perform skips the steps already done. CleanUpAssets deletes the trimmed file only, never the
 * caller's original.
 */
using System.IO;
using System.Threading.Tasks;
using IxneVia.BL.Interfaces.Enums.Social;
using IxneVia.Client.BL.RedditAdapters.Api;
using IxneVia.Client.BL.SocialAdapters.Common;
using IxneVia.Client.BL.SocialAdapters.Common.VideoPage;
using IxneVia.Client.BL.Utils.Upload;

namespace IxneVia.Client.BL.RedditAdapters.ShareHandlers {
	public class RedditShareHandlerVideo : RedditShareHandlerBase {
		private const string kRedditProvider = "reddit";
		protected string _mediaUrl;
		protected string _sharePageUrl;
		protected bool _trimmed;

		public RedditShareHandlerVideo(RedditApi redditApi, RedditShareParams shareParams)
			: base(redditApi, shareParams)
		{
			_shareParams = shareParams;
			_redditApi = redditApi;
			_mediaType = ShareMediaType.Video;
		}

		public bool Trimmed {
			get { return _trimmed; }
		}

		/// <summary>
		/// Perform share
		/// </summary>
		public override async Task<bool> Perform()
		{
			await base.Perform();

			if (!await TrimVideo()) {
				SetLastError(ApiStatus.Error.FailedToTrimVideo);
				return false;
			}

			if (string.IsNullOrEmpty(_mediaUrl)) {
				_mediaUrl = await new ChunkedUploader(
					new ChunkedUploader.Parameters(kRedditProvider, _shareParams.Asset)
				).UploadFileAsync();

				if (string.IsNullOrEmpty(_mediaUrl)) {
					SetLastError(ApiStatus.Error.ChunkedUploader);
					return false;
				}
			}

			if (string.IsNullOrEmpty(_sharePageUrl)) {
				_sharePageUrl = await GenerateSharePageUrl(_shareParams, _mediaUrl, _retryCount);
			}

			if (string.IsNullOrEmpty(_sharePageUrl)) {
				SetLastError(ApiStatus.Error.GenerateShareUrl);
				return false;
			}

			var response = await _redditApi.SubmitLinkPost(_shareParams, _sharePageUrl);

			if (!response.Key.Success) {
				_logger.LogError("Failed to upload video to Reddit: " + _shareParams.Asset.FullName);
				SetLastError(response.Key.ErrorCode, response.Value);
				return false;
			}

			SetSuccessfulUrl(response.Value);

			// Always true here, because the failure case returned above.
			return response.Key.Success;
		}

		private async Task<bool> TrimVideo()
		{
			if (_shareParams.Trimming == null) {
				return true;
			}

			FileInfo trimResult = null;

			trimResult = await VideoUtils.TrimVideo(_shareParams.Asset, _shareParams.Trimming);

			if (trimResult == null) {
				return false;
			}

			// The new parameters point Asset at the trimmed copy and set Trimming to null, so a
			// later Perform finds no segment and does not trim that file again.
			_shareParams = new RedditShareParams(trimResult, _shareParams.Subreddit, _shareParams.Title, _shareParams.Description,
				null, _shareParams.GameClassId, _shareParams.GameTitle, _shareParams.Tags, _shareParams.Metadata);
			_trimmed = true;

			return true;
		}

		private async Task<string> GenerateSharePageUrl(RedditShareParams shareParams, string mediaUrl, int retryCount)
		{
			// A missing GameClassId is sent as -1, and Tags are sent as the page's events.
			var url = await VideoPageApi.GenerateUrl(new GenerateUrlParams() {
				MediaUrl = mediaUrl,
				Provider = kRedditProvider,
				GameClassId = shareParams.GameClassId ?? -1,
				GameTitle = shareParams.GameTitle,
				Events = shareParams.Tags,
				Metadata = shareParams.Metadata
			});

			if (!string.IsNullOrEmpty(url)) {
				_logger.LogInfo("Got a Share Page url = {0}", url);
				return url;
			}

			_logger.LogError("Failed to generate video page url");

			return null;
		}

		public override void CleanUpAssets()
		{
			// Only a trimmed copy is deleted, because Asset then refers to the file TrimVideo
			// produced; a failed delete is logged, not thrown.
			if (!_trimmed) {
				return;
			}

			try {
				_shareParams.Asset.Delete();
			} catch (System.Exception exc) {
				_logger.LogErrorEx("Failed to delete trimmed video: " + _shareParams.Asset.FullName, exc);
			}
		}
	}
}
