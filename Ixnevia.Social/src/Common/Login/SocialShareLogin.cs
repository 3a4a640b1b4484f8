/*
 * Runs a browser-based social network login whose result arrives over a pub/sub websocket. Perform
 * closes any earlier socket, asks the server for a one-time token, connects the socket with it,
 * stores the token and opens the network's auth page in the default browser with that token. The
 * server later pushes a JSON array to HandlePubSubMessage. A "p" entry carries a login token
 * passed to LoggedIn, an "e" entry carries an error passed to NotifyDisconnection, and the socket
 * is closed after either. Disconnect clears the stored token, so another login needs a new
 * Perform.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ixnevia.Social.Common.Video;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.CommonUtils.Web;
using IxneVia.Client.CommonUtils.Web.RestApi;
using IxneVia.Client.CommonUtils.Web.SocketIO;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixnevia.Social.Common.Login
{
    public class SocialShareLogin : SocialShareLoginBase
    {
        #region Members

        /// <summary>
        /// Set only after the websocket connects in Perform; null means no login attempt is ready
        /// to prompt.
        /// </summary>
        private string _socialLoginToken;

        #endregion

        public eSocialNetwork Network { get; }

        public SocialShareLogin(eSocialNetwork network)
        {
            Network = network;
        }

        /// <summary>
        /// The checks run in a fixed order and the first failing one decides the error: no token,
        /// then no network, then a closed socket, then a browser that can't be opened.
        /// </summary>
        private SocialShareLoginResult PerformUserLogin()
        {
            if (_socialLoginToken == null)
            {
                return new SocialShareLoginResult(false, eSocialLoginError.FailedToGetPubSubToken);
            }

            if (Network == eSocialNetwork.None)
            {
                return new SocialShareLoginResult(false, eSocialLoginError.InvalidSocicalNewtork);
            }

            if (!IsWebsocketConnected)
            {
                return new SocialShareLoginResult(false, eSocialLoginError.PubSubConnectionFailure);
            }

            if (!PromptUserLogin(_socialLoginToken))
            {
                return new SocialShareLoginResult(false, eSocialLoginError.FailedToOpenBrowser);
            }

            return new SocialShareLoginResult(true, null);
        }

        #region Main

        public async Task<SocialShareLoginResult> Perform()
        {
            // Closes the socket of any earlier attempt before starting a new one.
            lock (this)
            {
                CloseWebSocket();
            }

            if (Network == eSocialNetwork.None)
            {
                return new SocialShareLoginResult(false, eSocialLoginError.InvalidSocicalNewtork);
            }

            string socialLoginInfo = await GetSocialLoginInfo();

            if (socialLoginInfo == null)
            {
                return new SocialShareLoginResult(false, eSocialLoginError.FailedToGetPubSubToken);
            }

            if (!ConnectToWebSocket(socialLoginInfo))
            {
                return new SocialShareLoginResult(false, eSocialLoginError.PubSubConnectionFailure);
            }

            // Saved only after the socket connects; the failure returns above leave whatever value
            // the field already held.
            _socialLoginToken = socialLoginInfo;

            return PerformUserLogin();
        }

        public override void Disconnect()
        {
            _socialLoginToken = null;

            base.Disconnect();
        }

        #endregion

        /// <summary>
        /// Returns null when the request fails, when the body isn't a JSON object with a "token"
        /// key, or when that token is empty; Perform maps all of these to FailedToGetPubSubToken.
        /// </summary>
        private async Task<string> GetSocialLoginInfo()
        {
            KeyValuePair<RestApiStatus, string> result = await _apiRequest.GetAsync(RestApiRequest.ApplyBaseAddress(kSocialAccountsSubscribeUrl), true, null);

            if (!result.Key.Success)
            {
                _logger.LogError("Failed to get Ixnevia token: " + result.Value);

                return null;
            }

            JObject response = JsonUtils.Deserialize<JObject>(result.Value);

            JToken tokenValue;
            if (response == null || !response.TryGetValue("token", out tokenValue))
            {
                return null;
            }

            string token = tokenValue.ToString();
            return string.IsNullOrEmpty(token) ? null : token;
        }

        private bool PromptUserLogin(string token)
        {
            string networkName = GetNetworkLoginUrlName();
            // The network's URL name and the token are the format arguments, and the base-address
            // override is applied to the finished URL.
            string url = RestApiRequest.ApplyBaseAddress(string.Format(kSocialAccountsAuthBaseUrl, networkName, token));

            return OpenUrlInDefaultBrowser(url);
        }

        #region Override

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

            // A message is expected to be a JSON array whose first element is a type tag and whose
            // second is a JSON object payload.
            JArray response = JsonUtils.Deserialize<JArray>(args.Message.Data);

            // A message that can't be read as an array ends the session.
            if (response == null)
            {
                _logger.LogError("Failed to deserialize social message");

                CloseWebSocket();
                return;
            }

            // A failed cast, a missing array element, or the exception rethrown by
            // DecodeSocialMessage all land in the catch below, which reports "internal-exception"
            // and closes the socket.
            try
            {
                if ((string)response[0] == "p")
                {
                    DecodeSocialMessage((JObject)response[1]);

                    CloseWebSocket();
                }
                else if ((string)response[0] == "e")
                {
                    _logger.LogWarning("received social login ({0}) error: {1} ", Network.ToString(), response[1]);

                    DecodeErrorMessage((JObject)response[1]);

                    CloseWebSocket();
                }
                else
                {
                    _logger.LogWarning("unsupported message: " + response[0]?.ToString());
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to decode message: " + response[0]?.ToString(), ex);

                NotifyDisconnection("internal-exception");
                CloseWebSocket();
            }
        }

        private void DecodeErrorMessage(JObject message)
        {
            try
            {
                // A payload without an "error" key casts to null, and that null is what gets
                // reported; a non-string value throws and is reported as "server error".
                string err = (string)message["error"];
                NotifyDisconnection(err);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Error decoding error message: " + message, ex);
                NotifyDisconnection("server error");
            }
        }

        private void DecodeSocialMessage(JObject message)
        {
            string token;

            try
            {
                // Any parse failure is logged here and rethrown as a plain exception for
                // HandlePubSubMessage's catch, so LoggedIn is reached only with a parsed token.
                token = message.ToObject<SocialShareLoginMessage>().Token;
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Error decoding social message", ex);

                throw new Exception("error parsing token");
            }

            LoggedIn(token);
        }

        #endregion

        public override void Logout()
        {
            base.Logout();
        }

        public override string ToString()
        {
            return $"SocialLogin_{Network}_{base.ToString()}";
        }

        private string GetNetworkLoginUrlName()
        {
            // Google uses a dedicated name in the auth URL; every other network uses its enum
            // member name as written.
            if (Network == eSocialNetwork.Google)
                return "client-google";

            return Network.ToString();
        }
    }
}
