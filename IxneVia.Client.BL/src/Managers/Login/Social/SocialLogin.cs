/*
 * Runs a social network login that happens in the browser and whose outcome arrives over a
 * websocket. Perform gets a subscription token, opens the socket with it and stores it. It then
 * calls PerformUserLogin, which opens the browser at the network's auth page with that same token.
 * The server later pushes a message. A "p" message carries the user's token and relay data, which
 * are decoded and passed to LoggedIn. An "e" message carries an error that is forwarded through
 * NotifyDisconnection. After either kind, or after a decode failure, the socket is closed.
 */
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers.Login.Logic.Social;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.CommonUtils.Web;
using IxneVia.Client.CommonUtils.Web.RestApi;
using IxneVia.Client.CommonUtils.Web.SocketIO;
using IxneVia.Client.CommonUtils.ClassExtensions;
using Newtonsoft.Json.Linq;
using IxneVia.BL.Interfaces.Enums;
using Ixnevia.Login.Model;
using Ixnevia.Social.Common.Login;
using System;
using System.Threading.Tasks;

namespace IxneVia.Client.BL.Managers.Login.Social
{
	/// <summary>
	/// Success by default; a failure carries an eSocialLoginError code.
	/// </summary>
	public sealed class SocialLoginResult : ApiStatus<eSocialLoginError>
	{
		public SocialLoginResult(bool success = true, eSocialLoginError? errorCode = null)
		{
			Success = success;
			ErrorCode = errorCode;
		}
	}

	public class SocialLogin : LoginBase
	{

		#region Fields

		/// <summary>
		/// Subscription token from GetSocialLoginInfo. It is set only after the websocket connects,
		/// cleared by Disconnect, and reused by PerformUserLogin to build the browser URL.
		/// </summary>
		private IxneviaToken _socialLoginToken;

        private eSocialNetwork _currentNetwork;
		public eSocialNetwork Network
		{
			get { return _currentNetwork; }
		}

		#endregion

		public SocialLogin(eSocialNetwork network)
		{
			_currentNetwork = network;
		}

		/// <summary>
		/// Checks run in this order: missing token, expired token, unset network, closed socket,
		/// then browser launch. An expired token restarts the full Perform only when resetIfExpired
		/// is true. Perform passes false, so a newly fetched token that has already expired cannot
		/// loop back into Perform.
		/// </summary>
		public async Task<SocialLoginResult> PerformUserLogin(bool resetIfExpired = true)
		{
			if (_socialLoginToken == null)
				return new SocialLoginResult(false, eSocialLoginError.FailedToGetPubSubToken);

			if (resetIfExpired && _socialLoginToken.Expired)
				return await Perform();

			// A network value of 0 counts as unset.
			if (_currentNetwork == 0)
				return new SocialLoginResult(false, eSocialLoginError.FailedToOpenBrowser);

			if (!IsWebsocketConnected)
				return new SocialLoginResult(false, eSocialLoginError.PubSubConnectionFailure);

			if (!PromptUserLogin(_socialLoginToken.EncodedToken))
				return new SocialLoginResult(false, eSocialLoginError.FailedToOpenBrowser);

			return new SocialLoginResult();
		}

		public async Task<SocialLoginResult> Perform()
		{
			// Under a lock on this instance, the pending-request flag is cleared and the old
			// socket closed before a new subscription starts.
			lock (this)
			{
				if (_awaitingRequest == true)
					_awaitingRequest = false;

				CloseWebSocket();
			}

			if (_currentNetwork == 0)
				return new SocialLoginResult(false, eSocialLoginError.InvalidSocicalNewtork);

			IxneviaToken socialLoginToken = await GetSocialLoginInfo();
			if (socialLoginToken == null)
				return new SocialLoginResult(false, eSocialLoginError.FailedToGetPubSubToken);
			
			// The token is stored only if the socket connects; after a failed connect, the
			// previous _socialLoginToken stays in place.
			if (!ConnectToWebSocket(socialLoginToken.EncodedToken))
				return new SocialLoginResult(false, eSocialLoginError.PubSubConnectionFailure);
			
			_socialLoginToken = socialLoginToken;

			return await PerformUserLogin(false);
		}

		public override void Disconnect()
		{
			_socialLoginToken = null;

			base.Disconnect();
		}
		
		#region Auxiliary Methods

		/// Gets a token to sign to social events
		private async Task<IxneviaToken> GetSocialLoginInfo()
		{
			// A failed request, a body without "token", or a token that fails to decode all give
			// null, which Perform reports as FailedToGetPubSubToken.
			var response = await _apiRequest.GetAsync(kSocialAccountsSubscribeUrl);

			if (!response.Key.Success)
			{
				_logger.LogError("Failed to get Ixnevia token: " + response.Value);
				return null;
			}

			var json = JsonUtils.Deserialize<JObject>(response.Value);
			if (!json.TryGetValue("token", out var tokenJson)) return null;

			IxneviaToken ixneviaToken = null;
			try
			{
				ixneviaToken = IxneviaToken.Decode(json.GetProperty("token").ToString());
			}
			catch (Exception ex)
			{
				_logger.LogErrorEx("Failed to parse Ixnevia Token", ex);
			}
			return ixneviaToken;
		}

		private bool PromptUserLogin(string token)
		{
			// The URL template gets the network's declared name and the token as its two
			// arguments.
			string url = string.Format(kSocialAccountsAuthBaseUrl, _currentNetwork.GetDeclaredName(), token);
			return OpenUrlInDefaultBrowser(url);
		}

		/// <summary>
		/// Replaces the base handling: every socket close event is reported with the reason
		/// "unexpected-disconnection".
		/// </summary>
		protected override void OnWSDisconnected(object sender, CloseEventArgs e)
		{
			NotifyDisconnection("unexpected-disconnection");
		}

		protected override void HandlePubSubMessage(object obj, MessageEventArgs args)
		{
			if (args == null || args.Message == null || args.Message.Data == null)
			{
				_logger.LogInfo("Received empty message from PubSub");
				return;
			}

			// Messages are JSON arrays: element 0 is the type tag and element 1 is the payload
			// object.
			var json = JsonUtils.Deserialize<JArray>(args.Message.Data);
			if (json == null)
			{
				_logger.LogError("Failed to deserialize social message");
				CloseWebSocket();
				return;
			}

			try
			{
				// For "p", the socket is closed only after DecodeSocialMessage succeeds. If
				// decoding throws, the catch below reports "internal-exception" and closes the
				// socket instead.
				if ((string)json[0] == "p")
				{
					DecodeSocialMessage((JObject)json[1]);
					CloseWebSocket();
				}
				else if ((string)json[0] == "e")
				{
					_logger.LogWarning("received social login ({0}) error: {1} ", _currentNetwork.ToString(), json[1]);
					DecodeErrorMessage((JObject)json[1]);
					CloseWebSocket();
				}
				else
				{
					// Unknown tags are logged, and the socket stays open for further messages.
					_logger.LogWarning("unsupported message: " + json[0]);
				}
			}
			catch (Exception ex)
			{
				_logger.LogErrorEx("Failed to decode message: " + json[0], ex);

				NotifyDisconnection("internal-exception");
				CloseWebSocket();
			}
		}
		
		/// <summary>
		/// Forwards the payload's "error" string as the disconnection reason. A missing key passes
		/// a null reason, and a value that cannot be cast to string falls back to "server error".
		/// </summary>
		private void DecodeErrorMessage(JObject message)
		{
			try
			{
				var error = (string) message["error"];
				NotifyDisconnection(error);
			}
			catch (Exception ex)
			{
				_logger.LogErrorEx("Error decoding error message: " + message, ex);
				NotifyDisconnection("server error");
			}
		}

		private void DecodeTokenMessage(string message)
		{
			var decodedToken = IxneviaToken.Decode(message);
			LoggedIn(decodedToken);
		}

		/// <summary>
		/// Decode failures are logged and rethrown as a generic exception, so HandlePubSubMessage
		/// reports "internal-exception". If only attaching the relay data fails, that failure is
		/// ignored and the token is still used.
		/// </summary>
		private void DecodeSocialMessage(JObject message)
		{
			IxneviaToken ixneviaToken = null;

			try
			{
				var data = message.ToObject<SocialLoginMessage>();
				ixneviaToken = IxneviaToken.Decode(data.Token);
				
				try
				{
					ixneviaToken.RelayData = data.Relay;
				}
				catch
				{
				}
			}
			catch (Exception ex)
			{
				_logger.LogErrorEx("Error decoding social message", ex);

				throw new Exception("error parsing token");
			}

			// LoggedIn receives only the decoded token, with no user profile.
			LoggedIn(ixneviaToken);
		}
		#endregion

		public override void Logout()
		{
			base.Logout();
		}

		public override string ToString()
		{
			return string.Format("SocialLogin_{0}_{1}", _currentNetwork, base.ToString());
		}
	}
}
