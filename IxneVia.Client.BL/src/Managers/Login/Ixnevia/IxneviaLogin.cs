/*
 * Signs a user in to an accounts service with either an email or username plus password, or a user
 * id plus session token, then checks the returned token through Connect. Both Perform overloads
 * follow the same path. They send the request, turn any failed response into a login error code,
 * take the token from the JSON body and pass it to Connect. Connect parses the token, rejects it
 * if expired, loads the user profile and calls LoggedIn. If the token is still unverified, a
 * websocket is opened, and HandlePubSubMessage waits for a verification message before closing the
 * socket and renewing the token.
 */
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.CommonUtils.Web;
using IxneVia.Client.CommonUtils.Web.RestApi;
using IxneVia.Client.CommonUtils.Web.SocketIO;
using Newtonsoft.Json.Linq;
using Ixnevia.Login.Model;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace IxneVia.Client.BL.Managers.Login.Ixnevia
{
	public class IxneviaLogin : LoginBase
	{
		/// <summary>
		/// Endpoint that receives the password login POST.
		/// </summary>
		private const string kIxneviaAccountsUserLogin = "https://accounts.example/users/login";

		/// <summary>
		/// Compared against the lowercased second element of a pub/sub message to decide whether
		/// the account is now verified.
		/// </summary>
		private const string kUserVerifiedMessage = "verified";

		#region Login

		public async Task<IxneviaLoginResult> Perform(string emailOrUsername, string password, object extra)
		{
			// The body holds the identifier under "id", the password's MD5 hash under "password",
			// and any extra fields added below.
			var loginData = new JObject();
			loginData["id"] = emailOrUsername;
			try
			{
				// If hashing throws, the request is sent without a "password" key instead of the
				// login being aborted.
				loginData["password"] = CommonUtils.SharedFramework.Utils.MD5HashUTF8(password);
			}
			catch
			{
			}

			// Extra fields are written after id and password, so an extra field with either of
			// those names replaces its value.
			AddExtraLoginData(extra, loginData);

			var response = await _apiRequest.PostAsync(kIxneviaAccountsUserLogin, loginData.ToString());
			
			if (!response.Key.Success)
			{
				_logger.LogError(
					$"Failed to get token during login (Code={response.Key.ErrorCode}) (Response={response.Value})");
				// Every non-success response, whatever its status, is turned into a result by
				// GenerateLoginErrorResult.
				return GenerateLoginErrorResult(response);
			}

			var responseJson = JsonUtils.Deserialize<JObject>(response.Value);
			// A successful response without a "token" property is reported as TokenNotFound and
			// never reaches Connect.
			if (!responseJson.TryGetValue("token", out var tokenJson))
			{
				_logger.LogError("Login response received does not contain a token");
				return new IxneviaLoginResult(false, eIxneviaLoginError.TokenNotFound);

			}

			// InvalidToken covers every Connect failure (unparsable, expired, or no profile) and
			// also the case where _token is still empty afterward.
			if (!await Connect(responseJson.GetProperty("token").ToString()) || string.IsNullOrEmpty(_token))
			{
				return new IxneviaLoginResult(false, eIxneviaLoginError.InvalidToken);
			}
			// With the default arguments, this means success with no error code.
			return new IxneviaLoginResult();
		}

		/// <summary>
		/// The uid fills the session login URL template, and the session token is sent with the
		/// GET. The rest of the path matches the password overload.
		/// </summary>
		public async Task<IxneviaLoginResult> Perform(string uid, string token)
		{
			var sessionData = new JObject();

			sessionData["sessionToken"] = token;
			string url = string.Format(kIxneviaAccountsSessionLogin, uid);
			
			var response = await _apiRequest.GetAsync(url, true, token);
			
			if (!response.Key.Success)
			{
				_logger.LogError(
					$"Failed to get token during login (Code={response.Key.ErrorCode}) (Response={response.Value})");
				return GenerateLoginErrorResult(response);
			}

			var responseJson = JsonUtils.Deserialize<JObject>(response.Value);
			if (!responseJson.TryGetValue("token", out var tokenJson))
			{
				_logger.LogError("Login response received does not contain a token");
				return new IxneviaLoginResult(false, eIxneviaLoginError.TokenNotFound);

			}

			if (!await Connect(responseJson.GetProperty("token").ToString()) || string.IsNullOrEmpty(_token))
			{
				return new IxneviaLoginResult(false, eIxneviaLoginError.InvalidToken);
			}
			return new IxneviaLoginResult();
		}

		/// <summary>
		/// Returns true only when the token parses, has not expired, and a user profile was
		/// fetched. _token is stored before the profile request, so it stays set even when that
		/// request returns null.
		/// </summary>
		public async Task<bool> Connect(string encodedToken)
		{
			var accessToken = ParseToken(encodedToken);
			if (accessToken == null)
			{
				return false;
			}

			if (accessToken.Expired)
			{
				_logger.LogError("Cannot connect user. Token has expired.");
				return false;
			}
			_token = encodedToken;

			var userProfile = await GetUser(accessToken, true);
			if (userProfile == null)
			{
				return false;
			}

			// An unverified token takes the profile's verification flag. A user who has been
			// verified since the token was issued therefore gets no websocket in LoggedIn.
			if (accessToken.Unverified)
			{
				_logger.LogInfo("Token is currently unverified.");
				accessToken.Unverified = userProfile.Unverified;
			}
			
			LoggedIn(accessToken, userProfile);

			return true;
		}

		#endregion
		
		/// <summary>
		/// After the base handling, an unverified user gets a websocket subscription keyed by the
		/// encoded token, which is how the verification message arrives.
		/// </summary>
		protected override void LoggedIn(IxneviaToken accessToken, global::Ixnevia.Login.Model.UserProfile userProfile = null)
		{
			base.LoggedIn(accessToken, userProfile);

			if (accessToken.Unverified)
			{
				ConnectToWebSocket(accessToken.EncodedToken);
			}
		}

		/// <summary>
		/// Any existing socket is closed first, and a new one is opened only if the renewed token
		/// is still unverified.
		/// </summary>
		protected override void OnTokenRenew(IxneviaToken newToken)
		{
			base.OnTokenRenew(newToken);

			CloseWebSocket();
			if (newToken.Unverified)
			{
				ConnectToWebSocket(newToken.EncodedToken);
			}
		}

		/// <summary>
		/// Expects a JSON string array whose second element is the status text. The socket is
		/// closed in the finally block whatever the text is, and only a "verified" status leads to
		/// a token renewal.
		/// </summary>
		protected override async void HandlePubSubMessage(object obj, MessageEventArgs args)
		{
			if (args == null || args.Message == null || args.Message.Data == null)
			{
				_logger.LogInfo("Received empty message from PubSub");
				return;
			}

			string[] message = JsonUtils.Deserialize<string[]>(args.Message.Data);
			if (message == null)
			{
				_logger.LogError("Failed to deserialize token message");
				CloseWebSocket();
				return;
			}

			bool verified = false;
			try
			{
				// An array shorter than two elements, or a null second element, throws here. The
				// exception is logged and verified stays false.
				verified = message[1].ToLower() == kUserVerifiedMessage;
			}
			catch (Exception ex)
			{
				_logger.LogErrorEx("Failed to handle message", ex);
			}
			finally
			{
				CloseWebSocket();
			}

			_logger.LogInfo("Got user verification " + verified);

			if (verified)
			{
				// Renewal uses the encoded token that Connect stored.
				await RenewToken(_token);
			}
		}

		/// <summary>
		/// The default error is AccountsServiceUnresponsive. A 401 is refined from the message in
		/// the body; otherwise an ErrorReceived code becomes InternalServerError. Example: status
		/// 401 with message "invalid-password" gives WrongPassword.
		/// </summary>
		private IxneviaLoginResult GenerateLoginErrorResult(KeyValuePair<RestApiStatus, string> response)
		{
			var error = eIxneviaLoginError.AccountsServiceUnresponsive;
			if (response.Key.StatusCode == HttpStatusCode.Unauthorized) // 401, something causes the server to respond with 401 when normally shouldn't :(
			{
				error = LoginErrorFromJson(response.Value);
			}
			else if (response.Key.ErrorCode == RestApiError.ErrorReceived)
			{
				error = eIxneviaLoginError.InternalServerError;
			}


			try
			{
				_logger.LogInfo("login repose server error: " + response.Key.StatusCode);
			}
			catch
			{
			}

			return new IxneviaLoginResult(false, error);
		}

		/// <summary>
		/// Maps the three known message strings to their error codes. Any other message, a missing
		/// message, or unparsable JSON falls through to InternalServerError.
		/// </summary>
		private eIxneviaLoginError LoginErrorFromJson(string json)
		{
			try
			{
				var jsonObj = JsonUtils.Deserialize<JObject>(json);
				switch (jsonObj.GetProperty("message").ToString())
				{
					case "invalid-params":
						return eIxneviaLoginError.InvalidOrMissingParams;
					case "invalid-password":
						return eIxneviaLoginError.WrongPassword;
					case "user-doesnt-exist":
						return eIxneviaLoginError.UserDoesNotExist;
				}
			}
			catch (Exception ex)
			{
				_logger.LogErrorEx("Failed to parse login error response json", ex);
			}

			return eIxneviaLoginError.InternalServerError;
		}

		/// <summary>
		/// Flattens the extra object into key/value pairs and copies each value as a string into
		/// the login body. A failure partway through is logged, and the fields already added stay
		/// in the body.
		/// </summary>
		private void AddExtraLoginData(object extraData, JObject loginData)
		{
			if (extraData == null)
			{
				return;
			}
			
			try
			{
				var extras = JsonUtils.ObjectToDictionary(extraData);

				foreach (var extra in extras)
				{
					loginData[extra.Key] = extra.Value.ToString();
				}
			}
			catch (Exception ex)
			{
				_logger.LogErrorEx("Failed to deserialize login extra data", ex);
			}

		}

		public override string ToString()
		{
			return "IxneviaLogin_" + base.ToString();
		}
	}

	/// <summary>
	/// Success with no error code by default; a failure carries an eIxneviaLoginError.
	/// </summary>
	public sealed class IxneviaLoginResult : ApiStatus<eIxneviaLoginError>
	{
		public IxneviaLoginResult(bool success = true, eIxneviaLoginError? errorCode = null)
		{
			Success = success;
			ErrorCode = errorCode;
		}
	}
}
