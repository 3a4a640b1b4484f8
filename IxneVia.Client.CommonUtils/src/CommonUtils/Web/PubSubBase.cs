/*
 * Base for a publish/subscribe client that reaches its server over WebSocketIO and makes REST
 * calls through RestApiRequest, supplying the bearer token for those calls. ConnectToWebSocket
 * replaces any previous socket and hooks the socket events. It then starts the connection and
 * blocks until the connect or failure handler signals the shared wait handle, or until the timeout
 * passes. Subclasses handle incoming messages. Disconnect raises Disconnected only when
 * _disconnected is false. Dispose tears everything down without notifying subscribers.
 */
using System;
using System.Threading;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework.DefaultBrowser;
using IxneVia.Client.CommonUtils.Web.RestApi;
using IxneVia.Client.CommonUtils.Web.SocketIO;

namespace IxneVia.Client.CommonUtils.Web
{
    public class DisconnectedEventsArgs : EventArgs
    {
        public DisconnectedEventsArgs(string error = null)
        {
            // A null error becomes an empty string, so handlers can read Error without a null
            // check.
            Error = error != null ? error : string.Empty;
        }

        public string Error { get; private set; }
    }

    public abstract class PubSubBase : IRestApiRequestDelegate, IDisposable
    {
// ReSharper disable InconsistentNaming
        protected const string kPubSubUrl = "accountsps.example";
// ReSharper restore InconsistentNaming

        protected static readonly ILogger _logger = LogHelper.GetLogger();

        /// <summary>
        /// Notify if the connection has been found out to be disconnected
        /// </summary>
        public event EventHandler<DisconnectedEventsArgs> Disconnected;

        protected WebSocketIO _webSocketIO;
        protected string _token;
        protected RestApiRequest _apiRequest;

        protected object _sync = new object();
        /// <summary>
        /// Starts true, so Disconnect does nothing until the flag is cleared after a connection.
        /// </summary>
        protected bool _disconnected = true;
        protected bool _awaitingRequest;
        protected bool _connectionError;

        /// <summary>
        /// Auto-reset handle that the OnConnected and OnConnectionFailure handlers set;
        /// ConnectToWebSocket waits on it.
        /// </summary>
        protected EventWaitHandle _pubSubConnectionHandler;

        public PubSubBase()
        {
            _apiRequest = new RestApiRequest(this);
        }

        protected bool ConnectToWebSocket(string encodedToken)
        {
            // Drops any earlier socket so its handlers cannot fire into this attempt.
            CloseWebSocket();
            // Cleared before the new socket exists, because the failure handler sets it from the
            // socket's thread.
            _connectionError = false;

            _webSocketIO = new WebSocketIO(this.PubSubUrl, 80, encodedToken);
            // The hooks and the wait handle must exist before Connect; otherwise an early connect
            // or failure signal would be lost, and WaitOne would run with no handle.
            RegisterToWebSocketEvents();
            if (!_webSocketIO.Connect())
            {
                return false;
            }

            // Connect only starts the socket; this wait covers both the transport opening and the
            // server's CONNECT packet, for up to ConnectionTimeoutMs (15000 ms by default).
            if (!_pubSubConnectionHandler.WaitOne(ConnectionTimeoutMs))
            {
                _logger.LogError("Timed out waiting for PubSub connection");
                _connectionError = true;
            }

            // True only when the connect handler signalled and no failure was flagged.
            return !_connectionError;
        }

        protected virtual int ConnectionTimeoutMs { get { return 15000; } }

        protected void CloseWebSocket()
        {
            if (_webSocketIO != null)
            {
                // Only the disconnect handler is removed by name; WebSocketIO.Dispose clears its
                // own event fields, which also drops the lambdas hooked in
                // RegisterToWebSocketEvents.
                _webSocketIO.OnDisconnected -= OnWSDisconnected;
                _webSocketIO.Dispose();
                _webSocketIO = null;
            }
        }

        protected virtual void RegisterToWebSocketEvents()
        {
            _pubSubConnectionHandler = new EventWaitHandle(false, EventResetMode.AutoReset);

            _webSocketIO.OnConnected += (obj, args) =>
            {
                _pubSubConnectionHandler.Set();
            };

            _webSocketIO.OnConnectionFailure += (obj, args) =>
            {
                _logger.LogError(string.Format("Failed to connect to PubSub: {0} ({1})", args.Error, args.Reason));
                _connectionError = true;
                _pubSubConnectionHandler.Set();
            };

            _webSocketIO.OnDisconnected += OnWSDisconnected;
            _webSocketIO.OnMessage += HandlePubSubMessage;
        }

        protected virtual void OnWSDisconnected(object sender, CloseEventArgs e)
        {
            Console.WriteLine("Web socket disconnected " + this.ToString());
        }

        protected abstract void HandlePubSubMessage(object obj, MessageEventArgs args);

        protected virtual void NotifyDisconnection(string error = null)
        {
            if (Disconnected != null)
            {
                Disconnected(this, new DisconnectedEventsArgs(error));
            }
        }

        protected bool OpenUrlInDefaultBrowser(string url)
        {
            // Order of preference: the registered default browser, then the active one, then the
            // operating system's own handler through WebUtils; the first launch that succeeds
            // returns true.
            var registeredInfo = BrowserLookup.GetRegisteredDefault(true);
            var activeInfo = BrowserLookup.GetActive();

            if (registeredInfo != null)
            {
                _logger.LogInfo("Launching with default browser: {0}", registeredInfo.browserName);
                if (BrowserLauncher.Launch(url, registeredInfo, false, null))
                {
                    return true;
                }
            }

            if (activeInfo != null)
            {
                _logger.LogInfo("Launching with active browser: {0}", activeInfo.browserName);
                if (BrowserLauncher.Launch(url, activeInfo, false, null))
                {
                    return true;
                }
            }

            // Default to OS mechanism
            _logger.LogInfo("No default browser found, allow OS to select it");
            return WebUtils.OpenUrlInDefaultBrowser(url);
        }
        
        #region Properties

        protected virtual string PubSubUrl { get { return kPubSubUrl; } }

        protected bool IsWebsocketConnected { get { return _webSocketIO != null && _webSocketIO.Connected; } }

        #endregion

        #region IRestApiRequestDelegate Members

        /// <summary>
        /// With _token "abc" this returns "Bearer abc"; with a null or empty token it returns null.
        /// </summary>
        public virtual string GetToken()
        {
            if (!String.IsNullOrEmpty(_token))
            {
                return "Bearer " + _token;
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region IDisposable Members

        public virtual void Disconnect()
        {
            // Guard so that repeated calls raise Disconnected only once until the flag is cleared
            // again.
            if (_disconnected)
                return;

            _awaitingRequest = false;
            _disconnected = true;
            NotifyDisconnection();
        }

        public virtual void Dispose()
        {
            // Subscribers are dropped first, so the Disconnect call below cannot notify them
            // during teardown.
            Disconnected = null;
            Disconnect();
            CloseWebSocket();
            _pubSubConnectionHandler?.Dispose();
            _pubSubConnectionHandler = null;
        }

        #endregion
    }
}
