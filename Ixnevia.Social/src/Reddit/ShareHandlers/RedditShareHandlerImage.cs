/*
 * Posts an image to Reddit and then learns the new post's URL over a websocket. On success
 * SubmitImagePost returns a websocket address as its value. GetShareUrlFromWebsocket connects to
 * it and takes the "redirect" field of the first text message whose type is "success". A failure
 * message, socket error, close or parse error instead completes the wait with null, which Perform
 * reports as a share-URL error.
 */
using Newtonsoft.Json;
using Ixnevia.Social.Common;
using Ixnevia.Social.Reddit.Api;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WebSocketSharp;

namespace Ixnevia.Social.Reddit.ShareHandlers
{
    public class RedditShareHandlerImage : RedditShareHandlerBase
	{
		protected string _sharePageUrl;

		public RedditShareHandlerImage(RedditApi redditApi, RedditShareParams shareParams) : base(redditApi, shareParams)
		{
			_shareParams = shareParams;
			_redditApi = redditApi;
			// Marks this share as a screenshot rather than a video.
			_mediaType = IxneVia.BL.Interfaces.Enums.Social.ShareMediaType.Screenshot;
		}

		public override async Task<bool> Perform(CancellationToken? token = null)
		{
			await base.Perform();

			KeyValuePair<ApiStatus, string> response = await _redditApi.SubmitImagePost(ShareParams);

			if (!response.Key.Success)
			{
				_logger.LogError("Failed to upload image to Reddit: " + _shareParams.Asset.FullName);
				// The response value is passed along as error detail when the submit fails.
				SetLastError(response.Key.ErrorCode, response.Value);
				return false;
			}

			var url = await GetShareUrlFromWebsocket(response.Value);
			if (string.IsNullOrEmpty(url))
			{
				_logger.LogError("Failed to obtain Reddit share url");
				SetLastError(ApiStatus.Error.GenerateShareUrl);
				return false;
			}

			SetSuccessfulUrl(url);
			return true;
		}

		private async Task<string> GetShareUrlFromWebsocket(string websocketUrl)
		{
			if (string.IsNullOrEmpty(websocketUrl)) return null;

			// Bridges the socket's event callbacks to a single awaitable result; whichever handler
			// calls TrySetResult first decides it.
			var tcs = new TaskCompletionSource<string>();

			var ws = new WebSocket(websocketUrl);
			// Restricts the connection to TLS 1.2 and 1.3.
			ws.SslConfiguration.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12 | System.Security.Authentication.SslProtocols.Tls13;
			ws.OnOpen += (sender, e) =>
			{
				_logger.LogInfo($"Websocket opened");
			};
			ws.OnClose += (sender, e) =>
			{

				_logger.LogInfo($"Websocket closed");
				// A close before any usable message ends the wait with null.
				tcs.TrySetResult(null);
			};
			ws.OnError += (sender, e) =>
			{
				_logger.LogError("Websocket error: " + e.Message);
				// TrySetResult keeps the first result, so a second error or message is ignored.
				tcs.TrySetResult(null);
			};
			ws.OnMessage += (sender, e) =>
			{
				//"{\"type\": \"failed\", \"payload\": {\"errors\": [[\"ALREADY_SUB\", \"that link has already been submitted\", \"url\"]]}}"
				if (e.IsText)
				{
					try
					{
					dynamic json = JsonConvert.DeserializeObject(e.Data);
					// Any type other than "success", including a missing one, counts as failure,
					// as in the "failed" payload shown above.
					if ((string)json["type"] != "success") // i.e. - Failure
					{
						_logger.LogError($"Receieved bad message from websocket: {e.Data}");
						tcs.TrySetResult(null);
						return;
					}
					// A missing payload throws and is caught below, while a missing redirect casts
					// to null; both make Perform fail.
					tcs.TrySetResult((string)json["payload"]["redirect"]);
					}
					catch (Exception ex)
					{
						_logger.LogError("Failed to read websocket message: " + ex.Message);
						tcs.TrySetResult(null);
					}
				}
			};
			// The handlers are registered before connecting so no early event is missed;
			// ConnectAsync does not block here.
			ws.ConnectAsync();

			// Waits with no timeout: if the socket stays open without sending a text message, an
			// error or closing, this await never finishes.
			var result = await tcs.Task;
			// Closing fires OnClose again, but its TrySetResult is ignored because the task
			// already has a result.
			ws.Close();

			if (!string.IsNullOrEmpty(result))
			{
				_logger.LogInfo("Received Reddit share url: " + result);
			}

			return result;
		}
	}
}
