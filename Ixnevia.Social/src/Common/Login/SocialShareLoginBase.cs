/*
 * Base for social-network logins built on the inherited pub/sub connection. It keeps the current
 * token in inherited state, publishes it through internal events and renews it over REST. LoggedIn
 * records a new token and clears the waiting and disconnected flags before raising OnLoggedIn.
 * Logout closes the web socket and marks the session disconnected. RenewToken asks the accounts
 * service for a fresh token, then stores it and raises TokenRenew on success. It maps each
 * failure, including a thrown exception, to a TokenRenewResult error code instead of throwing.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.CommonUtils.Web;
using Ixnevia.Login.Logic;
using Ixnevia.Login.Model;

namespace Ixnevia.Social.Common.Login
{
    public abstract class SocialShareLoginBase : PubSubBase
    {
        internal event EventHandler<string> OnLoggedIn;

        protected const string kSocialAccountsBaseUrl = "https://accounts.ixnevia.example";
        protected const string kSocialAccountsSubscribeUrl = kSocialAccountsBaseUrl + "/subscribe/social-login";
        /// <summary>
        /// Composite format string: the first argument fills the path segment after /auth/ and the
        /// second fills the token query parameter.
        /// </summary>
        protected const string kSocialAccountsAuthBaseUrl = kSocialAccountsBaseUrl + "/auth/{0}?token={1}";
        protected const string kSocialAccountsAuthRenewBaseUrl = kSocialAccountsBaseUrl + "/auth/token/renew";

        public SocialShareLoginBase()
            : base()
        {
        }

        /// <summary>
        /// Subscriber lists are dropped before the base teardown, so this instance no longer holds
        /// references to its listeners.
        /// </summary>
        public override void Dispose()
        {
            OnLoggedIn = null;
            TokenRenew = null;
            base.Dispose();
        }

        protected virtual void LoggedIn(string token)
        {
            // The three fields change together under _sync, so a reader holding the lock never
            // sees the new token paired with stale flags; the event is raised only after the lock
            // is released.
            lock (_sync)
            {
                _awaitingRequest = false;
                _disconnected = false;
                _token = token;
            }

            OnLoggedIn?.Invoke(this, token);
        }

        public virtual void Logout()
        {
            lock (_sync)
            {
                CloseWebSocket();
            }

            _disconnected = true;
        }
        
        internal event EventHandler<string> TokenRenew;

        public async Task<TokenRenewResult> RenewToken(IxneviaToken token)
        {
            return await RenewToken(token.EncodedToken);
        }

        protected async Task<TokenRenewResult> RenewToken(string encodedToken)
        {
            try
            {
                // A 400 or 401 status yields Relog and any other failed status yields Unknown. A
                // successful body must be JSON with a token property, otherwise the result is
                // Internal.
                var response = await _apiRequest.GetAsync(RestApiRequest.ApplyBaseAddress(SocialShareLoginBase.kSocialAccountsAuthRenewBaseUrl), true);
                if (!response.Key.Success)
                {
                    _logger.LogError(
                        $"Failed to get token during login (Code={response.Key.ErrorCode}) (Response={response.Value})");
                    if (response.Key.StatusCode == HttpStatusCode.BadRequest ||
                        response.Key.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        return new TokenRenewResult(false, eTokenRenewError.eTokenRenewError_Relog);
                    }

                    return new TokenRenewResult(false, eTokenRenewError.eTokenRenewError_Unknown);
                }

                JObject jsonResult = JsonUtils.Deserialize<JObject>(response.Value);
                if (!jsonResult.TryGetValue("token", out _))
                {
                    _logger.LogError($"Login response received does not contain a token");
                    return new TokenRenewResult(false, eTokenRenewError.eTokenRenewError_Internal);
                }
                var token = jsonResult.GetProperty("token").ToString();
                if (token is null)
                {
                    return new TokenRenewResult(false, eTokenRenewError.eTokenRenewError_Internal);
                }
                _token = token;

                OnTokenRenew(token);
                return new TokenRenewResult(true);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Renew unknown error", e);
                return new TokenRenewResult(false, eTokenRenewError.eTokenRenewError_Internal);
            }
        }

        protected virtual void OnTokenRenew(string newToken)
        {
            TokenRenew?.Invoke(this, newToken);
        }
    }
}
