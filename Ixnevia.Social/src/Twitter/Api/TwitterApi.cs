/*
 * Wraps a Tweetinvi client for one Twitter account and reports login progress to a delegate.
 * SetToken stores a token pair and starts a background login that fetches the profile, then calls
 * OnLoggedIn or disconnects. Before each profile request, SyncUserCredentials rebuilds the client
 * when the pair has changed, or revokes the token when the pair is empty. The upload methods
 * return media that PostStatus can attach to a tweet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ixnevia.Social.Common;
using Ixnevia.Social.Common.Login;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.Enums.Social;
using IxneVia.Client.CommonUtils.Logging;
using Tweetinvi;
using Tweetinvi.Events;
using Tweetinvi.Models;
using Tweetinvi.Parameters;
using Tweetinvi.Parameters.Enum;

namespace Ixnevia.Social.Twitter.Api
{
	public class TwitterApi : ITwitterApi
	{
		private static readonly ILogger _logger = LogHelper.GetLogger();

		private const string kUrlTwitterStatus = "https://twitter.com/{0}/status/{1}";

		// Create a new app in https://developer.twitter.com/ to receive your keys
		private const string kConsumerKey    = "YOUR_CONSUMER_KEY";
		private const string kConsumerSecret = "YOUR_CONSUMER_SECRET";

		private string _currentToken;
		private string _currentSecret;
		private TwitterClient _client;
		private ITwitterApiDelegate _delegate;

		/// <summary>
		/// Joins token and secret with an ampersand, e.g. "abc&amp;xyz"; after Clear it is just
		/// "&amp;".
		/// </summary>
		public string CurrentToken => $"{_currentToken}&{_currentSecret}";
		/// <summary>
		/// Starts true, so GetUserInfoAsync refuses requests until StartLoginAsync clears it;
		/// Disconnect acts only while it is false.
		/// </summary>
		private bool _disconnected = true;

		public TwitterApi(ITwitterApiDelegate apiDelegate)
		{
			_delegate = apiDelegate;
		}

		internal string ConsumerKey => kConsumerKey;
		internal string ConsumerSecret => kConsumerSecret;

		public async Task SetToken(string token, string secret)
		{
			// Clearing first marks the session disconnected, so an empty token leaves the instance
			// logged out without raising OnLoggedOut.
			Clear();

			if (string.IsNullOrEmpty(token))
			{
				// With the stored pair now empty, this revokes the old client's access token and
				// strips its credentials before the client is dropped.
				await SyncUserCredentials();
				_client = null;

				// not a login
				return;
			}

			_currentToken = token;
			_currentSecret = secret;

			var creds = new TwitterCredentials(ConsumerKey, ConsumerSecret,
				token, secret);
			_client = new TwitterClient(creds);

			// Not awaited, so SetToken returns before login finishes; the outcome reaches the
			// caller only through the delegate callbacks.
			StartLoginAsync();
		}

		public void Disconnect()
		{
			if (_disconnected)
			{
				return;
			}

			Clear();
			_delegate.OnLoggedOut();
		}

		private void Clear()
		{
			_currentToken = string.Empty;
			_currentSecret = string.Empty;
			_disconnected = true;
		}

		private async void StartLoginAsync()
		{
			_delegate.OnLoggingIn();

			// Must be cleared before GetUserInfoAsync runs, which otherwise returns Disconnected
			// straight away.
			_disconnected = false;

			var userInfo = await GetUserInfoAsync();
			if (!userInfo.Key.Success)
			{
				Disconnect();
				return;
			}

			var user = userInfo.Value;
			_delegate.OnLoggedIn(user);
		}

		public async Task<KeyValuePair<ApiStatus, TwitterUser>> GetUserInfoAsync()
		{
			if (_disconnected)
			{
				return new KeyValuePair<ApiStatus, TwitterUser>(
					ApiStatus.Create(false, ApiStatus.Error.Disconnected),
					null);
			}

			var hasToken = await SyncUserCredentials();
			if (!hasToken)
			{
				_logger.LogError("Twitter user is signed out or no access token available");
				return new KeyValuePair<ApiStatus, TwitterUser>(
					ApiStatus.Create(false, ApiStatus.Error.Disconnected),
					null);
			}

			IAuthenticatedUser user = null;
			try
			{
				user = await _client?.Users.GetAuthenticatedUserAsync();
			}
			catch (Exception e)
			{
				_logger.LogErrorEx("Failed to authenticate Twitter user", e);
			}

			// Reached both when the request threw and when it returned no user; both cases report
			// UnknownError.
			if (user == null)
			{
				_logger.LogError("Twitter API request to verify credentials failed");
				return new KeyValuePair<ApiStatus, TwitterUser>(
					ApiStatus.Create(false, ApiStatus.Error.UnknownError),
					null);
			}

			var result = new TwitterUser
			{
				Id         = user.Id.ToString(),
				Email      = user.Email,
				ScreenName = user.ScreenName,
				Name       = user.Name,
				Avatar     = user.ProfileImageUrl,
			};

			return new KeyValuePair<ApiStatus, TwitterUser>(
				ApiStatus.Create(true, ApiStatus.Error.Ok),
				result);
		}

		/// <summary>
		/// 5 * 1024 * 1024 = 5,242,880 bytes per upload chunk.
		/// </summary>
		private const int kMaxChunkByteSize = 5 * 1024 * 1024; // 5MB

		internal async Task<IMedia> UploadVideo(FileInfo asset,
			Action<ShareState, int> OnProgress,
			System.Threading.CancellationToken? token = null)
		{
			try
			{
				// Last reported percentage; starting at -1 makes sure the first Working update,
				// even 0, is passed on.
				var progress = -1;
				void OnProgressInternal(IMediaUploadProgressChangedEventArgs args)
				{
					if (args.State == UploadProgressState.Working)
					{
						// Repeated percentages are dropped, so updates of 10, 10 and 11 reach
						// OnProgress as 10 and 11 only.
						if (args.Percentage != progress)
						{
							progress = args.Percentage;
							OnProgress?.Invoke(ShareState.Uploading, progress);
						}
					}
				}

				var bytes = File.ReadAllBytes(asset.FullName);
				// Cancellation is checked only between steps, after reading the file and after the
				// upload, not during the upload.
				token?.ThrowIfCancellationRequested();

				var media = await _client.Upload
					.UploadMessageVideoAsync(new UploadMessageVideoParameters(bytes)
					{
						MediaCategory = MediaCategory.Video,
						MaxChunkSize  = kMaxChunkByteSize,
						UploadStateChanged = OnProgressInternal,
					});

				token?.ThrowIfCancellationRequested();
				// Waits until the server has processed the video, so the returned media carries
				// its full metadata.
				await _client.Upload.WaitForMediaProcessingToGetAllMetadataAsync(media);
				return media;
			}
			catch (OperationCanceledException oce)
			{
				// throw it so the caller can properly handle it with the cancellation token
				throw oce;
			}
			catch (Exception e)
			{
				_logger.LogErrorEx("Failed to upload video to Twitter: " + asset.FullName, e);
			}

			return null;
		}

		/// <summary>
		/// Uploads without progress reporting or cancellation and returns null if reading or
		/// uploading fails.
		/// </summary>
		internal async Task<IMedia> UploadImage(FileInfo asset)
		{
			try
			{
				var bytes = File.ReadAllBytes(asset.FullName);

				var media = await _client.Upload
					.UploadMessageImageAsync(new UploadMessageImageParameters(bytes)
					{
						MediaCategory = MediaCategory.Image,
					});

				return media;
			}
			catch (Exception e)
			{
				_logger.LogErrorEx("Failed to upload image to Twitter: " + asset.FullName, e);
			}

			return null;
		}

		/// <summary>
		/// Returns the status URL on success; a null media leaves the media list empty.
		/// </summary>
		public async Task<KeyValuePair<ApiStatus, string>> PostStatus(string text, IMedia media = null)
		{
			ITweet response = null;
			try
			{
				response = await _client.Tweets.PublishTweetAsync(new PublishTweetParameters
				{
					Text   = text,
					Medias = media == null ? new List<IMedia>() : new List<IMedia> { media },
				});
			}
			catch (Exception e)
			{
				_logger.LogErrorEx("Failed to publish tweet", e);
			}


			if (response == null)
			{
				_logger.LogError("Failed to publish tweet");
				return new KeyValuePair<ApiStatus, string>(
					ApiStatus.Create(false, ApiStatus.Error.UnknownError),
					null);
			}

			try
			{
				return new KeyValuePair<ApiStatus, string>(
					ApiStatus.Create(true, ApiStatus.Error.Ok),
					string.Format(kUrlTwitterStatus, response.CreatedBy.Id, response.Id));
			}
			catch
			{
				// The tweet is already published, so if its URL can't be built the call still
				// reports success, with the site root.
				return new KeyValuePair<ApiStatus, string>(
					ApiStatus.Create(true, ApiStatus.Error.Ok),
					"https://twitter.com");
			}
		}

		private async Task<bool> SyncUserCredentials()
		{
			// An empty token or secret means signed out: if a client exists, revoke its token on
			// the server, then strip its credentials.
			if (string.IsNullOrEmpty(_currentToken) ||
				string.IsNullOrEmpty(_currentSecret))
			{
				if (_client != null)
				{
					try
					{
						await _client.Auth.InvalidateAccessTokenAsync();
					}
					catch (Exception e)
					{
						_logger.LogErrorEx("Failed to invalidate Twitter tokens", e);
					}

					_client.Credentials = null;
				}

				return false;
			}

			// Rebuilds when there is no client, no credentials or credentials that differ from the
			// stored pair; if construction throws, the old client stays and true is still
			// returned.
			if (_client?.Credentials == null ||
				_client.Credentials.AccessToken != _currentToken ||
				_client.Credentials.AccessTokenSecret != _currentSecret)
			{
				try
				{
					_client = new TwitterClient(new TwitterCredentials(
						kConsumerKey, kConsumerSecret,
						_currentToken, _currentSecret));
				}
				catch (Exception e)
				{
					_logger.LogErrorEx("Failed to create new Twitter client", e);
				}
			}

			return true;
		}
	}
}
