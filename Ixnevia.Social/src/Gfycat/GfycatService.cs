/*
 * Connects a Gfycat account through an OAuth implicit-flow login page in a browser window, and
 * shares video to Gfycat. The access token comes back in the fragment of the about:blank redirect,
 * which browserWindowUrlChangedCallback reads before handing the token to GfycatApi. GfycatApi
 * reports login progress back through the IGfycatApiDelegate methods at the end of the class,
 * which update Model.ConnectionStatus. Share validates the params, trims the video, checks its
 * size and picks a handler. If GfycatApi returns a user, the handler uploads to that account;
 * otherwise it uses the Ixnevia page. The handler either runs queued on m_Actions or inline with
 * progress forwarded, and PerformShare turns its outcome into share events, analytics and a
 * ShareResult.
 */
using Ixnevia.Social.Common;
using Ixnevia.Social.Common.Share;
using Ixnevia.Social.Gfycat.Api;
using Ixnevia.Social.Gfycat.ShareHandlers;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.EventArgs.Social;
using IxneVia.BL.Interfaces.Services;
using IxneVia.BL.Interfaces.Services.Settings;
using IxneVia.Client.CommonUtils.Helper;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Web;
using Ixnevia.Notifications;
using Ixnevia.Video;
using System;
using IxneVia.BL.Interfaces.Synchronization;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using BLEventArgs = IxneVia.BL.Interfaces.EventArgs;
using Enums = IxneVia.BL.Interfaces.Enums;

namespace Ixnevia.Social.Gfycat
{
	public class GfycatService : ShareServiceBase, IGfycatApiDelegate
	{
		/// <summary>
		/// One logger for all instances, with stack traces turned off.
		/// </summary>
		private static readonly ILogger _logger = LogHelper.GetLogger(enableStackTrace: false);

		private const string kIxneviaGfycatClientId = "YOUR_GFYCAT_CLIENT_ID";
		/// <summary>
		/// Placeholders: {0} client id, {1} state challenge, {2} redirect URI. With
		/// response_type=token, Gfycat returns the access token in the redirect's URL fragment
		/// rather than in its query.
		/// </summary>
		private const string kGfycatLoginPageUrl = "https://gfycat.com/oauth/authorize?client_id={0}&scope=all&state={1}&response_type=token&redirect_uri={2}";

		/// <summary>
		/// Redirect target for login. browserWindowUrlChangedCallback ignores every URL that does
		/// not start with it.
		/// </summary>
		private const string kAboutBlank = "about:blank";
		private const string kUrlParamError = "error";
		private const string kUrlParamState = "state";
		/// <summary>
		/// Suffix that contentScriptDeleteToken navigates to ("about:blank?disconnect"). The URL
		/// callback uses it to tell a sign-out redirect from a login redirect.
		/// </summary>
		private const string kUrlParamDisconnect = "disconnect";

		/// <summary>
		/// Random per service instance. It is sent as the OAuth state and must come back unchanged
		/// in the redirect, or the login is rejected.
		/// </summary>
		private string _uniqueStateChallenge = Guid.NewGuid().ToString();
		/// <summary>
		/// Titles longer than this are cut to 140 characters in ValidateParams instead of failing
		/// validation.
		/// </summary>
		private const int kMaxTitleLength = 140;

		private ISynchronizationContext _syncContext;

		/// <summary>
		/// Trim length used when a share has no Trimming: 60 * 1000 = 60000 ms, so the shared clip
		/// covers 0 to 60 s.
		/// </summary>
		public const int DefaultMaxVideoLengthInMS = 60 * 1000;

		#region Virtual ShareServiceBase

		public override Enums.eSocialNetwork SocialNetwork => Enums.eSocialNetwork.Gfycat;

		#endregion

		private GfycatApi _gfycatApi;
		/// <summary>
		/// Callers get only the IGfycatApi interface; the handlers are given the concrete
		/// _gfycatApi.
		/// </summary>
		public IGfycatApi API => _gfycatApi;

		private readonly IVideoService _videoService;
		private readonly IWindowsManagerBL _windowsManager;

		public GfycatService(ISocialSettingsService settingsService, IIxneviaServerService serverService,
			ISynchronizationContext syncContext, IWindowsManagerBL windowsManager, IVideoService videoService, ISocialNotificationPoster notificationPoster)
			: base(settingsService, serverService, notificationPoster)
		{
			_syncContext = syncContext;
			_windowsManager = windowsManager;
			_videoService = videoService;
			// The API is created with this service as its delegate, so OnLoggingIn, OnLoggedIn and
			// OnLoggedOut come back here.
			_gfycatApi = new GfycatApi(this);
			Flags = Enums.eAccountServiceFlags.SupportsReconnection;

			// Queued actions run through the sync context. Because errorsAreFatal is false, an
			// exception in an action is logged at info level by the handler below.
			m_Actions = new ActionQueue(syncContext, nameof(GfycatService), errorsAreFatal: false);
			m_Actions.ThreadDispatcherUnhandledException += (sender, args) =>
			{
				_logger.LogInfo("Unhandled exception occurred", args.Exception);
			};

			Model = new GfycatModel();
		}

		#region Virtual AccountService

		/// <summary>
		/// Only GfycatShareParams are accepted; any other share type is refused.
		/// </summary>
		public override bool SupportsShareParamType<T>(T shareType)
		{
			return shareType is GfycatShareParams;
		}

		/// <summary>
		/// Opens the visible login window through the action queue and returns Model.IsConnected as
		/// it stands at that moment. The token itself arrives later through
		/// browserWindowUrlChangedCallback.
		/// </summary>
		public override bool PerformUserLogin()
		{
			try
			{
				// Fills the placeholders in order: client id, the per-instance state challenge,
				// and about:blank as redirect URI.
				string url = string.Format(kGfycatLoginPageUrl, kIxneviaGfycatClientId, _uniqueStateChallenge, kAboutBlank);
				var args = new BLEventArgs.OpenBrowserWindowEventArgs
				{
					Url = url,
					WindowID = Enums.eLegacyWindowID.eGfycatLogin.ToString(),
					WindowIsHidden = false,
					BrowserWindowStateChangedCallback = null,
					BrowserWindowUrlChangedCallback = browserWindowUrlChangedCallback,
				};

				m_Actions.RegisterSyncAction(() =>
		        {
			        _windowsManager?.OpenAuthWindow(args);
		        });
			}
			catch (Exception err)
			{
				_logger.HandleCatch(err, "unable to perform user signIn");
			}

			// Failures to build or queue the window are only logged, so a false result does not
			// tell a failed open apart from a login still in progress.
			return Model.IsConnected;
		}

		public override bool Logout()
		{
			// doDisconnect sets ConnectionStatus to Disconnected before it returns, so the result
			// reflects that status.
			doDisconnect();
			return !Model.IsConnected;
		}

		public override async Task<ShareResult> Share<T>(T shareParams, CancellationToken token)
		{
			// Dereferences shareParams.Asset before validation, so it needs non-null params with
			// an Asset.
			_logger.LogInfo("Gfycat share request for file: {0}", shareParams.Asset.FullName);

			GfycatShareParams gfycatParams = shareParams as GfycatShareParams;
			// Rejects null params, a missing file and a trim whose start is after its end. An
			// over-long title is shortened in place rather than rejected.
			if (!ValidateParams(gfycatParams))
			{
				return new ShareResult(ApiStatus.Create(false, ApiStatus.Error.InvalidShareParams));
			}

			// Trimming always runs: with no Trimming, a 90 s clip becomes its first 60 s. If
			// trimming returns nothing, the original params come back and are used.
			GfycatShareParams trimmedParams = await TrimVideo(gfycatParams);
			// The size limit is checked on the trimmed file, not on the file the caller passed in.
			if (trimmedParams.Asset.Length > Common.Video.VideoPageApi.kMaxVideoFileBytes)
			{
				_logger.LogError("Failed to share video to Gfycat - ExceedsMaxSize");
				return new ShareResult(ApiStatus.Create(false, ApiStatus.Error.ExceedsMaxSize));
			}

			// Check if logged in = is Gfycat connected to the user
			GfycatShareHandlerBase share;
			// A user from GetUserInfoAsync means an account is signed in, so the video goes to
			// that user's page; otherwise it goes through the Ixnevia page.
			var userInfo = await _gfycatApi.GetUserInfoAsync();
			if (userInfo.Value != null)
			{
				share = new GfycatShareHandlerUserPage(_gfycatApi, trimmedParams, userInfo.Value);
			}
			else
			{
				share = new GfycatShareHandlerIxneviaPage(_gfycatApi, trimmedParams);
			}
			// Taken from the caller's params; TrimVideo copies the same value into trimmedParams.
			UseIxneviaNotifications = gfycatParams.UseIxneviaNotifications;

			// Notification mode: the share is queued and Ok is returned before any upload happens.
			// Results arrive only through the share events, and the queued PerformShare gets no
			// token, so cancellation does not reach it.
			if (!gfycatParams.WaitForFinish)
			{
				// In case notification-based sharing has been requested, first register the share and return to user
				m_Actions.RegisterAsyncAction(async () =>
				{
					await PerformShare(share);
				});


				return new ShareResult(ApiStatus.Create(true, ApiStatus.Error.Ok));
			}

			// In waiting mode, a token already cancelled stops the share before the handler
			// starts.
			token.ThrowIfCancellationRequested();

			// Progress is forwarded only in waiting mode. The handler is unsubscribed in the
			// finally block whether PerformShare returns or throws.
			Action<Enums.Social.ShareState, int> onProgress = (s, p) => TriggerShareProgress(share, s, p);
			share.OnProgress += onProgress;

			try
			{
				return await PerformShare(share, token);
			}
			catch (Exception err)
			{
				throw err;
			}
			finally
			{
				share.OnProgress -= onProgress;
			}
		}

		protected override void doConnect(Dictionary<string, string> i_Credentials)
		{
			// Token and username are read from the credentials, but only the token is used here.
			string token = TokenFromCredentials(i_Credentials);
			string username = UsernameFromCredentials(i_Credentials);
			// A call while already connected, or with an empty token, leaves the current API token
			// unchanged.
			if (Model.IsConnected)
				return; //Already connected

			if (string.IsNullOrEmpty(token))
			{
				return;
			}

			_gfycatApi.SetToken(token);
		}

		protected override void doDisconnect()
		{
			// Local state is cleared first: stored token, API token, logged-in state and then
			// connection status. The hidden window afterwards only removes the token held by the
			// Gfycat page itself.
			ClearTokenLocally();
			_gfycatApi?.SetToken(string.Empty);
			TriggerLoggedInState(false);
			Model.ConnectionStatus = Enums.eCSConnectionStatus.Disconnected;

			try
			{
				var url = kGfycatLoginPageUrl;

				// Opens the login page hidden, with the content script injected. The window is
				// closed again by browserWindowUrlChangedCallback once the script navigates to the
				// disconnect URL.
				var args = new BLEventArgs.OpenBrowserWindowEventArgs
				{
					Url = url,
					WindowID = Enums.eLegacyWindowID.eGfycatLogin.ToString(),
					WindowIsHidden = true,
					BrowserWindowStateChangedCallback = null,
					BrowserWindowUrlChangedCallback = browserWindowUrlChangedCallback,
					ContentScript = contentScriptDeleteToken
				};

				m_Actions.RegisterSyncAction(() =>
				{
					_windowsManager?.OpenAuthWindow(args);
				});

			}
			catch (Exception err)
			{
				_logger.HandleCatch(err, "unable to perform sign out");
			}
		}

		/// <summary>
		/// Removes 'access_token' from the page's localStorage when storage exists, then navigates
		/// to about:blank?disconnect so the URL callback closes the hidden window.
		/// </summary>
		private string contentScriptDeleteToken =
		@"(function() {
          var theLocalStorage = window.localStorage;
          function tryRemovingToken() {
            if (typeof theLocalStorage != 'undefined') {
              theLocalStorage.removeItem('access_token');
            }

            window.location = 'about:blank?disconnect';
          }
          
          tryRemovingToken();
        })();";

		/// <summary>
		/// Handles every URL change in the login window; only the about:blank redirect is acted on.
		/// The window is closed before any parsing, so a failed login still closes it.
		/// </summary>
		private void browserWindowUrlChangedCallback(Uri url)
		{
			// Only trigger the rest of the call when we have a real url change from login to the redirect url
			if (url?.AbsoluteUri?.StartsWith(kAboutBlank) != true)
			{
				return;
			}

			_windowsManager?.CloseAuthWindow(Enums.eLegacyWindowID.eGfycatLogin.ToString());

			// Sign-out redirect from contentScriptDeleteToken: the window is closed and there is
			// no token to read.
			if (url.AbsoluteUri.EndsWith(kUrlParamDisconnect))
			{
				return;
			}

			try
			{
				// An error parameter means Gfycat refused the login; it is logged and no token is
				// set.
				string errorString = HttpUtility.ParseQueryString(url.AbsoluteUri).Get(kUrlParamError);
				if (!string.IsNullOrEmpty(errorString))
				{
					_logger.LogError("failed to perform login ({0})", errorString);
					return;
				}

				string parsedState = HttpUtility.ParseQueryString(url.AbsoluteUri).Get(kUrlParamState);
				// The state must match _uniqueStateChallenge exactly. A missing or different state
				// ends the login without using any token in the URL.
				if (string.IsNullOrEmpty(parsedState) || !parsedState.Equals(_uniqueStateChallenge))
				{
					_logger.LogError("failed to perform login (invalid state)");
					return;
				}

				// The token sits in the fragment because the request used response_type=token;
				// errors thrown while parsing are logged below.
				string gfycatAccessToken = ExtractTokenFromUrlFragment(url.Fragment);
				_gfycatApi.SetToken(gfycatAccessToken);
			}
			catch (Exception err)
			{
				_logger.LogErrorEx("failed to extract Gfycat token", err);
			}
		}

		#endregion

		/// <summary>
		/// Runs one handler attempt and turns its outcome into events and a ShareResult. A
		/// cancellation raises the cancelled event and is rethrown. Any other exception is
		/// swallowed and treated as failure. Otherwise the trimmed copy is deleted, and a cancelled
		/// token yields CancelledOperation with no failure event. A false result raises the failure
		/// event and returns UnknownError; success raises the success event and returns the gfy
		/// URL, which is null if SetLastSuccessfulGfycatUrl failed.
		/// </summary>
		private async Task<ShareResult> PerformShare(GfycatShareHandlerBase shareHandler, CancellationToken? token = null)
		{
			TriggerShareUploadStarted();
			var succeeded = false;
			try
			{
				succeeded = await shareHandler.Perform(token);
			}
			catch (OperationCanceledException err)
			{
				TriggerShareCancelled(new ShareFailedEventArgs(this, Enums.Social.ShareMediaType.Video, shareHandler));
				throw err;
			}
			catch (Exception unhandled)
			{

			}
			DeleteTrimmedVideo(shareHandler.ShareParams);

			if (token != null)
			{
				if (token.Value.IsCancellationRequested)
					return new ShareResult(ApiStatus.Create(false, ApiStatus.Error.CancelledOperation));
			}

			if (!succeeded)
			{
				TriggerShareFailed(shareHandler);
				return new ShareResult(ApiStatus.Create(false, ApiStatus.Error.UnknownError));
			}

			_logger.LogInfo("Successfully performed Gfycat share - {0}", shareHandler.ShareParams.AssetName);

			TriggerShareSucceeded(shareHandler.LastSuccessfulGfycatUrl, shareHandler.ShareParams);
			return new ShareResult(ApiStatus.Create(true, ApiStatus.Error.Ok), shareHandler.LastSuccessfulGfycatUrl?.AbsoluteUri);
		}

		/// <summary>
		/// Returns the text between the leading '#' and the first '&amp;', or the first '?' if
		/// there is no '&amp;'. Example: "#abc&amp;state=x" has '&amp;' at index 4, so Substring(1,
		/// 3) gives "abc". A fragment without '#' or without either separator returns null.
		/// </summary>
		private string ExtractTokenFromUrlFragment(string urlFragment)
		{
			if (!urlFragment.StartsWith("#"))
			{
				_logger.LogError("failed to perform login (no hash??)");
				return null;
			}

			int ampersandIndex = urlFragment.IndexOf('&');
			if (ampersandIndex == -1)
			{
				ampersandIndex = urlFragment.IndexOf('?');
			}

			if (ampersandIndex == -1)
			{
				_logger.LogError("failed to perform login (no token??)");
				return null;
			}

			return urlFragment.Substring(1, ampersandIndex - 1);
		}

		/// <summary>
		/// Uses the caller's Trimming or 0 to 60000 ms. When the video service returns a file, it
		/// builds new params around that file with the same ids, metadata, mode and callbacks, and
		/// with VideoTrimmed set so the copy is deleted later.
		/// </summary>
		private async Task<GfycatShareParams> TrimVideo(GfycatShareParams shareParams)
		{
			var trimmingSegment = new VideoCompositionSegment { startTime = 0, endTime = DefaultMaxVideoLengthInMS };
			if (shareParams.Trimming != null)
			{
				trimmingSegment = shareParams.Trimming;
			}

			FileInfo res = await _videoService.TrimVideo(shareParams.Asset, trimmingSegment);
			if (res == null)
			{
				// No trimmed file: the original params are used unchanged, and VideoTrimmed stays
				// false so the user's file is never deleted.
				return shareParams;
			}

			return new GfycatShareParams(res, shareParams.ApiParams)
			{
				ID = shareParams.ID,
				RequestingAppUID = shareParams.RequestingAppUID,
				GameClassId = shareParams.GameClassId,
				VideoTrimmed = true,
				Metadata = shareParams.Metadata,
				WaitForFinish = shareParams.WaitForFinish,
				UseIxneviaNotifications = shareParams.UseIxneviaNotifications,
				Callbacks = shareParams.Callbacks
			};
		}

		/// <summary>
		/// Deletes the asset only when it is a trimmed copy made by TrimVideo. Delete errors are
		/// logged and not passed on.
		/// </summary>
		private void DeleteTrimmedVideo(GfycatShareParams shareParams)
		{
			if (!shareParams.VideoTrimmed)
			{
				return;
			}

			try
			{
				shareParams.Asset.Delete();
			}
			catch (Exception err)
			{
				_logger.LogErrorEx("", err);
			}
		}

		private void TriggerShareUploadStarted()
		{
			var args = new ShareUploadEventArgs(this, Enums.Social.ShareMediaType.Video);
			TriggerShareUploadStarted(args);
		}

		private void TriggerShareFailed(GfycatShareHandlerBase shareHandler)
		{
			var args = new ShareFailedEventArgs(this, Enums.Social.ShareMediaType.Video, shareHandler);
			base.TriggerShareFailed(args);

			// The analytics counter carries the handler's LastError as "error" and LastSubError as
			// "sub_error", e.g. NetworkError with "gfycat_polling" after a polling timeout.
			SendAnalyticsCounter(eIxneviaAnalytics.SocialGfycatErrorCounter, shareHandler.ShareParams.GameClassId, new Dictionary<string, string> { {kUrlParamError, shareHandler.LastError.ToString()},
				{ "sub_error", shareHandler.LastSubError.ToString() } });
		}

		private void TriggerShareSucceeded(Uri uri, GfycatShareParams shareParams)
		{
			// The success context carries the game class id and the gfy URL, together with the
			// full share params.
			var shareContext = new SocialShareSuccessContext<GfycatShareParams>(new SocialShareSuccessContextBase.CommonParams
			{
				GameClassId = shareParams.GameClassId,
				Uri = uri
			}, shareParams);

			var args = new ShareSucceededEventArgs(this, Enums.Social.ShareMediaType.Video, shareContext);
			TriggerShareSucceeded(args);
			SendAnalyticsCounter(eIxneviaAnalytics.SocialGfycatReturnBackToGame, shareParams.GameClassId, null);
		}

		/// <summary>
		/// Called by the base class to retry a stored handler. Non-Gfycat handlers are logged and
		/// skipped. A handler at its retry limit gets its trimmed copy deleted and is dropped;
		/// otherwise it runs again with no cancellation token.
		/// </summary>
		protected override void PerformSingleShareRetry(ShareHandlerBase shareHandler)
		{
			if (!(shareHandler is GfycatShareHandlerBase gfycatShareHandler))
			{
				_logger.LogError("Failed to cast to GfycatShareHandler");
				return;
			}

			if (gfycatShareHandler.ReachedMaxRetries)
			{
				_logger.LogError("Reached max retries with trying to share {0}", gfycatShareHandler.ShareParams.Asset.FullName);
				DeleteTrimmedVideo(gfycatShareHandler.ShareParams);
				return;
			}

			PerformShare(gfycatShareHandler);
		}

		/// <returns> Returns true if shareParams is valid and can be shared, false otherwise </returns>
		private bool ValidateParams(GfycatShareParams shareParams)
		{
			// Check if there are share params
			if (shareParams == null)
			{
				// Null params are rejected before any other field is read.
				_logger.LogError("Empty params");
				return false;
			}

			if (shareParams.Asset == null || !shareParams.Asset.Exists)
			{
				_logger.LogError("File doesn't exist");
				return false;
			}

			// Title is valid (or empty)
			if (shareParams.ApiParams.Title != null && shareParams.ApiParams.Title.Length > kMaxTitleLength)
			{
				_logger.LogWarning("Title longer than {0}, shortening it to {0}", kMaxTitleLength);
				// Replaces ApiParams on the caller's object with a 140-character title, keeping
				// PrivateMode and Tags, so the caller sees the shortened title too.
				shareParams.ApiParams = new Common.Video.GfycatCreateParams(shareParams.ApiParams.Title.Substring(0, kMaxTitleLength), shareParams.ApiParams.PrivateMode, shareParams.ApiParams.Tags);
			}

			if (shareParams.Trimming != null && shareParams.Trimming.startTime > shareParams.Trimming.endTime)
			{
				// Start equal to end passes; only a start strictly after the end fails.
				_logger.LogError("Trim start time after end time");
				return false;
			}

			return true;
		}

		public void OnLoggedIn(GfycatUser userInfo)
		{
			// Stores the connection with the user's ToString() as the name and the API's current
			// token. Then it marks the model connected, reports the login and runs the base
			// class's pending share retries.
			successfullConnection(userInfo.ToString(), null, _gfycatApi.CurrentToken);
			Model.ConnectionStatus = Enums.eCSConnectionStatus.Connected;
			TriggerLoggedInState(true);
			PerformShareRetries();
		}

		public void OnLoggedOut()
		{
			// A logout reported by the API goes through the same path as a user logout, including
			// the hidden window that clears the page's token.
			doDisconnect();
		}

		public void OnLoggingIn()
		{
			Model.ConnectionStatus = Enums.eCSConnectionStatus.ConnectingLogin;
		}
	}
}
