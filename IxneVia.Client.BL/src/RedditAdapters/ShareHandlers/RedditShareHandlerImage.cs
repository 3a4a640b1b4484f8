/*
 * Shares an image to Reddit in two stages. It first submits the image post through the API, whose
 * successful response carries a websocket url. It then listens on that socket for a success
 * message whose payload holds the post's redirect link. That link becomes
 * SuccessfulRedditShareUri; a failed submit or an empty link sets the last error and returns
 * false.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using IxneVia.BL.Interfaces.Enums.Social;
using IxneVia.Client.BL.RedditAdapters.Api;
using IxneVia.Client.BL.SocialAdapters.Common;
using WebSocketSharp;

namespace IxneVia.Client.BL.RedditAdapters.ShareHandlers {
	public class RedditShareHandlerImage : RedditShareHandlerBase {
		protected string _sharePageUrl;

		public RedditShareHandlerImage(RedditApi redditApi, RedditShareParams shareParams)
			: base(redditApi, shareParams)
		{
			_shareParams = shareParams;
			_redditApi = redditApi;
			_mediaType = ShareMediaType.Image;
		}

		/// <summary>
		/// Perform share
		/// </summary>
		public override async Task<bool> Perform()
		{
			await base.Perform();

			// On success, response.Value is used as the websocket url; on failure, it is passed on
			// as the error detail.
			var response =  await _redditApi.SubmitImagePost(_shareParams);

			if (!response.Key.Success) {
				_logger.LogError("Failed to upload image to Reddit: " + _shareParams.Asset.FullName);
				SetLastError(response.Key.ErrorCode, response.Value);
				return false;
			}

			var shareLink = await GetShareUrlFromWebsocket(response.Value);

			if (string.IsNullOrEmpty(shareLink)) {
				_logger.LogError("Failed to obtain Reddit share url");
				SetLastError(ApiStatus.Error.GenerateShareUrl);
				return false;
			}

			SetSuccessfulUrl(shareLink);

			return true;
		}

		private async Task<string> GetShareUrlFromWebsocket(string websocketUrl)
		{
			if (string.IsNullOrEmpty(websocketUrl)) {
				return null;
			}

			// The first handler to report a result completes the task; because TrySetResult is
			// used, later close, error or message events change nothing.
			var tcs = new TaskCompletionSource<string>();

			var ws = new WebSocket(websocketUrl);
			ws.OnOpen += (sender, e) => {
				_logger.LogInfo("Websocket opened");
			};
			ws.OnClose += (sender, e) => {
				_logger.LogInfo("Websocket closed");
				tcs.TrySetResult(null);
			};
			ws.OnError += (sender, e) => {
				_logger.LogError("Websocket error: " + e.Message);
				tcs.TrySetResult(null);
			};
			ws.OnMessage += (sender, e) => {
				if (e.IsText) {
					dynamic response = JsonConvert.DeserializeObject(e.Data);

					// Any message whose type is not "success" ends the wait with null instead of
					// waiting for further messages.
					if ((string)response["type"] != "success") {
						_logger.LogError("Receieved bad message from websocket: " + e.Data);
						tcs.TrySetResult(null);
						return;
					}

					tcs.TrySetResult((string) response["payload"]["redirect"]);
				}
			};

			ws.ConnectAsync();

			// There is no timeout, so this waits until a message, an error or a close arrives.
			var shareUri = await tcs.Task;

			ws.Close();

			if (!string.IsNullOrEmpty(shareUri)) {
				_logger.LogInfo("Received Reddit share url: " + shareUri);
			}

			return shareUri;
		}
	}
}
