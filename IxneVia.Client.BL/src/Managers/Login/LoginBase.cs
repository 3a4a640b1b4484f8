/*
 * Handles the account side of a client session on top of PubSubBase: it records a login, closes
 * the socket on logout, fetches the user profile, cancels a pending account deletion, requests
 * short-lived extension tokens and renews the access token. Every request goes through the
 * inherited _apiRequest. A failed response is logged through _logger and turned into null or a
 * failure result. LoggedIn and a successful RenewToken both overwrite the shared _token and then
 * raise OnLoggedIn or TokenRenew with a LoginEventsArgs carrying the token.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ixnevia.Login.Logic;
using Ixnevia.Login.Model;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.CommonUtils.Web;
using IxneVia.Client.CommonUtils.Web.RestApi;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace IxneVia.Client.BL.Managers.Login
{
    /// <summary>
    /// Manages the client websocket connection (PubSub) and login handling
    /// </summary>
    public abstract class LoginBase : PubSubBase
    {
        protected const string kSocialAccountsBaseUrl = "https://accounts.platform.example";
        protected const string kSocialAccountsSubscribeUrl = "https://accounts.platform.example/subscribe/social-login";
        protected const string kSocialAccountsAuthBaseUrl = "https://accounts.platform.example/auth/{0}?token={1}";
        protected const string kSocialAccountsAuthRenewBaseUrl = "https://accounts.platform.example/auth/token/renew";
        protected const string kSocialAccountsUsersBaseUrl = "https://accounts.platform.example/users";
        protected const string kSocialAccountsUserProfile = "https://accounts.platform.example/users/profile";
        /// <summary>
        /// The {0} slot takes the extension id; GenerateShortLivedToken fills it with its uid
        /// argument through string.Format.
        /// </summary>
        protected const string kSocialAccountsGenerateToken = "https://accounts.platform.example/tokens/short-lived?extensionId={0}";
        protected const string kSocialAccountsVerifyToken = "https://accounts.platform.example/tokens/short-lived/verify?extensionId={0}";
        protected const string kIxneviaAccountsSessionLogin = "https://accounts.platform.example/tokens/short-lived/users/login?extensionId={0}";
        protected const string kSocialAccountsPrivacyUrl = "https://accounts.platform.example/privacy";
        /// <summary>
        /// Built by constant concatenation, so the {0} action slot follows the privacy path;
        /// CancelAccountDeletion fills it with kCancelAccountDeletionAction.
        /// </summary>
        protected const string kSocialAccountsPrivacyControlUrl = kSocialAccountsPrivacyUrl + "/control?action={0}";
        protected const string kCancelAccountDeletionAction = "cancel-account-deletion";

        internal event EventHandler<LoginEventsArgs> OnLoggedIn;
        internal event EventHandler<LoginEventsArgs> TokenRenew;

        /// <summary>
        /// Under _sync, clears the waiting and disconnected flags and keeps the encoded form of the
        /// token. OnLoggedIn is then raised outside the lock, so subscribers run without holding
        /// _sync. userProfile may be null and is passed on as is.
        /// </summary>
        protected virtual void LoggedIn(IxneviaToken accessToken, UserProfile userProfile = null)
        {
            lock (_sync)
            {
                _awaitingRequest = false;
                _disconnected = false;
                _token = accessToken.EncodedToken;
            }

            this.OnLoggedIn?.Invoke(this, new LoginEventsArgs(accessToken, userProfile));
        }

        /// <summary>
        /// Closes the websocket while holding _sync, then marks the session disconnected, which is
        /// the flag LoggedIn clears.
        /// </summary>
        public virtual void Logout()
        {
            lock (_sync)
            {
                this.CloseWebSocket();
            }

            _disconnected = true;
        }

        /// <summary>
        /// The third GetAsync argument, which RenewToken uses for the encoded token, is null here.
        /// The token parameter only supplies its Expired value to the profile. reportDisconnect is
        /// forwarded to the request. Returns null when the request fails or the body does not
        /// deserialize.
        /// </summary>
        public async Task<UserProfile> GetUser(IxneviaToken token, bool reportDisconnect = true)
        {
            var response = await _apiRequest.GetAsync(kSocialAccountsUserProfile, reportDisconnect, null);

            if (!response.Key.Success)
            {
                _logger.LogError(String.Format("failed to get user profile info ({0}) ({1})", response.Key.ErrorCode, response.Key.StatusCode));
                return null;
            }

            var profile = JsonUtils.Deserialize<UserProfile>(response.Value);

            if (profile == null)
            {
                return null;
            }

            profile.Expired = token.Expired;

            return profile;
        }


        public async Task<CancelAccountDeletionResult> CancelAccountDeletion()
        {
            // On a failed status the result reports ServerError, with the HTTP status cast to int
            // as NativeErrorCode. On success the default result means Success with no error code.
            var response = await _apiRequest.GetAsync(string.Format(kSocialAccountsPrivacyControlUrl, kCancelAccountDeletionAction), true);

            if (!response.Key.Success)
            {
                _logger.LogError(String.Format("failed to cancel user accountDeletion ({0}) ({1})", response.Key.ErrorCode, response.Key.StatusCode));
                return new CancelAccountDeletionResult(success: false, errorCode: eCancelAccountDeletionError.ServerError, serverCode: (int)response.Key.StatusCode);
            }

            return new CancelAccountDeletionResult();
        }

        /// <summary>
        /// A decoding exception is logged and turned into null, so callers check for null instead
        /// of catching.
        /// </summary>
        protected IxneviaToken ParseToken(string encodedToken)
        {
            IxneviaToken token = null;

            try
            {
                token = IxneviaToken.Decode(encodedToken);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to connect Ixnevia, invalid token", ex);
                return null;
            }

            return token;
        }

        /// <summary>
        /// Returns the "token" field of the JSON response for the extension id uid. It returns null
        /// on a failed status, on a response without that field, or on any exception raised while
        /// reading the body.
        /// </summary>
        public async Task<string> GenerateShortLivedToken(string uid)
        {
            try
            {
                KeyValuePair<RestApiStatus, string> response = await _apiRequest.GetAsync(string.Format(kSocialAccountsGenerateToken,uid),true);

                if (!response.Key.Success)
                {
                    _logger.LogError(string.Format("Failed to generate short lived token - ${0} (status: ${1})", response.Key.Error, response.Key.StatusCode));
                    return null;
                }

                JObject json = JsonUtils.Deserialize<JObject>(response.Value);

                JToken val;
                // val serves only as a presence check; the value is read again through
                // GetProperty.
                if (!json.TryGetValue("token", out val))
                {
                    _logger.LogError("Short lived response received does not contain a token");
                    return null;
                }

                return json.GetProperty("token").ToString();
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to request short lived token", ex);

                return null;
            }
        }

        public async Task<TokenRenewResult> RenewToken(IxneviaToken token)
        {
            // Renews using the token's encoded form.
            return await this.RenewToken(token.EncodedToken);
        }

        /// <summary>
        /// Sends the encoded token to the renew endpoint. On success it stores the new encoded
        /// token in _token and then raises TokenRenew through OnTokenRenew. A missing or
        /// undecodable token in the response gives UnknownError, and so does any exception.
        /// </summary>
        protected async Task<TokenRenewResult> RenewToken(string encodedToken)
        {
            try
            {
                KeyValuePair<RestApiStatus, string> response = await _apiRequest.GetAsync(kSocialAccountsAuthRenewBaseUrl, true, encodedToken);

                if (!response.Key.Success)
                {
                    // We request the user to only login again if, and only if, it is declared to do so by the backend
                    // To ensure that the user has enough time to update the code the client to handle new returned codes
                    _logger.LogError(String.Format("Failed to get token during login (Code={0}) (Response={1}) (error = {2})", response.Key.ErrorCode, response.Value, response.Key.Error));
                    // 400 and 401 map to AuthExpire, meaning the login itself has lapsed. Any
                    // other failing status, such as 500, maps to ServerError.
                    if (response.Key.StatusCode == HttpStatusCode.BadRequest || response.Key.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        return new TokenRenewResult(false, eTokenRenewError.AuthExpire);
                    }
                    else
                    {
                        return new TokenRenewResult(false, eTokenRenewError.ServerError);
                    }
                }

                JObject json = JsonUtils.Deserialize<JObject>(response.Value);
                JToken val;
                if (!json.TryGetValue("token", out val))
                {
                    _logger.LogError("Login response received does not contain a token");
                    return new TokenRenewResult(false, eTokenRenewError.UnknownError);
                }

                // The new token is decoded before it is stored, so an undecodable value leaves
                // _token unchanged.
                IxneviaToken newToken = this.ParseToken(json.GetProperty("token").ToString());

                if (newToken == null)
                {
                    return new TokenRenewResult(false, eTokenRenewError.UnknownError);
                }

                // _token is updated before the event fires, so handlers reading it already see the
                // renewed value.
                this._token = newToken.EncodedToken;

                this.OnTokenRenew(newToken);
                return new TokenRenewResult(true);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Renew unknown error", ex);
                return new TokenRenewResult(false, eTokenRenewError.UnknownError);
            }
        }

        /// <summary>
        /// Drops all event subscribers before disposing the base, so the later invocations of
        /// OnLoggedIn and TokenRenew find no handlers.
        /// </summary>
        public override void Dispose()
        {
            this.OnLoggedIn = null;
            this.TokenRenew = null;

            base.Dispose();
        }

        /// <summary>
        /// Override point for renewal; an override that skips the base call stops TokenRenew from
        /// being raised.
        /// </summary>
        protected virtual void OnTokenRenew(IxneviaToken newToken)
        {
            this.TokenRenew?.Invoke(this, new LoginEventsArgs(newToken));
        }
    }

    /// <summary>
    /// A null error is stored as an empty string, so Error is never null.
    /// </summary>
    public class LoginErrorEventsArgs : EventArgs
    {
        public LoginErrorEventsArgs(string error = null)
        {
            Error = (error != null)
                ? error
                : string.Empty;
        }

        public string Error { get; private set; }
    }

    /// <summary>
    /// Renewal passes only the token, so Profile is null in TokenRenew events.
    /// </summary>
    public class LoginEventsArgs : EventArgs
    {
        public LoginEventsArgs(IxneviaToken token, UserProfile profile = null)
        {
            this.Token = token;
            this.Profile = profile;
        }

        public IxneviaToken Token { get; private set; }


        public UserProfile Profile { get; private set; }
    }

    /// <summary>
    /// The default arguments mean success. After a failed request NativeErrorCode holds the HTTP
    /// status code; otherwise it is 0.
    /// </summary>
    public sealed class CancelAccountDeletionResult : ApiStatus<eCancelAccountDeletionError>
    {
        public CancelAccountDeletionResult(bool success = true, eCancelAccountDeletionError? errorCode = default(eCancelAccountDeletionError?), int serverCode = default(int))
        {
            this.Success = success;
            this.ErrorCode = errorCode;
            this.NativeErrorCode = serverCode;
        }

        public int NativeErrorCode { get; private set; }
    }
}
