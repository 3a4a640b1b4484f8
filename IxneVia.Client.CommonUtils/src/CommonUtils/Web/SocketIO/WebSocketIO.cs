/*
 * Runs a socket.io-style client over a websocket-sharp WebSocket. Each text frame is parsed by
 * Message.Create and dispatched on its packet id: an open packet stores the session id and starts
 * a keepalive timer, and a close packet starts closing. Message packets are split by type into
 * connect, error and data events. Connected needs both the transport open (WSOnOpen) and a CONNECT
 * packet. Close paths end in OnConnectionClosed, which, under a lock on this, reports once per
 * connection as OnConnectionFailure if either stage was missed, otherwise as OnDisconnected, and
 * then resets state.
 */
using System;
using System.Timers;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Web.SocketIO.Protocol;
using WebSocketSharp;
using Message = IxneVia.Client.CommonUtils.Web.SocketIO.Protocol.Message;

namespace IxneVia.Client.CommonUtils.Web.SocketIO
{
    public class WebSocketIO : IWebSocketIO
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        private WebSocket _ws;
        /// <summary>
        /// Created on the first open packet and disposed by StopTimer; each tick sends a keepalive
        /// frame.
        /// </summary>
        private Timer _keepAliveTimer;

        private bool _connectedWS = false;
        private bool _connectedToServer = false;

        /// <summary>
        /// True only between a CONNECT packet and the next close; Clear resets both flags.
        /// </summary>
        public bool Connected { get { return _connectedToServer && _connectedWS; } }

        /// <summary>
        /// Set when a close notification goes out, so a second close path for the same connection
        /// stays silent; only ConnectAsync resets it, and Clear does not.
        /// </summary>
        private bool _didNotfiyClosed = false;

        public WebSocketIO(string host, int port, string token)
        {
            var url = string.Format("ws://{0}:{1}/owsocket/?transport=websocket&token={2}", host, port, token);

            _ws = new WebSocket(url);

            _ws.OnOpen += WSOnOpen;
            _ws.OnClose += WSOnClose;
            _ws.OnError += WSOnError;

            _ws.OnMessage += WSOnMessage;
        }

        private bool ConnectAsync()
        {
            try
            {
                // An already open socket is reported as success without reconnecting.
                if (_ws.IsAlive)
                {
                    return true;
                }
                _didNotfiyClosed = false;
                // Returns before the connection exists; the outcome arrives later through
                // WSOnOpen, WSOnClose and the socket.io packets.
                _ws.ConnectAsync();
                return true;
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("Fail to connect async: {0}" + _ws.Url.Host, e);
                return false;
            }
        }

        /// <summary>
        /// True means the attempt started or the socket was already alive, not that the server
        /// accepted it.
        /// </summary>
        public bool Connect()
        {
            return ConnectAsync();
        }

        public void Close()
        {
            CloseWS();
        }

        public string SID { get; private set; }

        #region web socket event handlers
        private void WSOnOpen(object sender, EventArgs e)
        {
            s_Logger.LogInfo(string.Format("Open connection to {0}.", _ws.Url.Host));
            _connectedWS = true;
        }

        private void WSOnMessage(object sender, WebSocketSharp.MessageEventArgs e)
        {
            s_Logger.LogVerbose(string.Format("OnMessage {0}: {1}", _ws.Url.Host, e.Data));
            // Every exception is caught here, so a bad frame or a throwing subscriber is logged
            // instead of escaping into the WebSocket's event dispatch.
            try
            {
                HandleSocketIOMessage(Message.Create(e.Data));
            }
            catch (InvalidMessageException)
            {
                s_Logger.LogError(string.Format("invaliad message {0} :{1}", _ws.Url.Host, e.Data));
            }
            catch (UnSupportedMessageStructureException)
            {
                s_Logger.LogError(string.Format("Unsupported message  {0} :{1}", _ws.Url.Host, e.Data));
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx(string.Format("Handle socket message exception {0} :{1}", _ws.Url.Host, e.Data), ex);
            }
        }

        private void WSOnError(object sender, ErrorEventArgs e)
        {
            // Errors are only logged; state changes wait for the close event.
            s_Logger.LogError(string.Format("OnError {0}: message:{1} exception:{2}", _ws.Url.Host, e.Message, 
                e.Exception != null ? e.Exception.ToString() : "none"));
        }

        private void WSOnClose(object sender, WebSocketSharp.CloseEventArgs e)
        {
            s_Logger.LogInfo(string.Format("OnClose {0}: code:{1} reason:{2} ", _ws.Url.Host, e.Code, e.Reason));
            // The WebSocket's close reason is passed on; the error text and exception stay null on
            // this path.
            OnConnectionClosed(e.Reason);
        }
        #endregion

        private void OnConnectionClosed(string reason, string error = null, Exception ex = null)
        {
            // Stopped before the lock is taken, so no keepalive is sent during the close.
            StopTimer();
            try
            {
                lock (this)
                {
                    if (_didNotfiyClosed)
                    {
                        return;
                    }
                    // connectionFailure is true when the transport never opened or no CONNECT
                    // packet arrived, for example a socket that opened but got an error packet
                    // instead; an exception from a subscriber is swallowed by the empty catch.
                    NotfiyConnectionClosed(!_connectedWS || !_connectedToServer, reason, error, ex);
                }
            }
            catch
            { }
            finally
            {
                // Runs even when a notification was already sent, so the flags and SID are reset
                // after every close.
                Clear();
            }
        }

        private void Clear()
        {
            StopTimer();
            SID = string.Empty;
            _connectedWS = false;
            _connectedToServer = false;
        }

        private void StopTimer()
        {
            // Uses the same lock on this as OnConnectionClosed and the keepalive handler, so a
            // tick's send cannot overlap the timer's teardown.
            lock (this)
            {
                if (_keepAliveTimer != null)
                {
                    _keepAliveTimer.Close();
                    _keepAliveTimer.Dispose();
                    _keepAliveTimer = null;
                }
            }
        }

        #region socket io handling
        private void HandleSocketIOMessage(Message message)
        {
            // Ping and Pong packets are accepted silently; ids without a case are only logged.
            switch (message.ID)
            {
                case PacketId.Open:
                    OnOpenSocketIOConnetion(message);
                    return;
                case PacketId.Close:
                    OnCloseMessageIOConnetion(message);
                    return;
                case PacketId.Message:
                    HandleMessage(message);
                    return;
                case PacketId.Ping:
                case PacketId.Pong:
                    return;
            }

            s_Logger.LogVerbose(string.Format("Message handler is not supprted {0}: type:{1}", _ws.Url.Host, message.ID));
        }

        private void OnOpenSocketIOConnetion(Message openMessage)
        {
            try
            {
                var request = OpenMessage.Deserialize(openMessage.Data);

                // The timer is created once and kept until StopTimer disposes it, so a later open
                // packet only updates the interval.
                if (_keepAliveTimer == null)
                {
                    _keepAliveTimer = new Timer();
                    _keepAliveTimer.Elapsed += OnKeepAliceTimerElapsed;
                }

                if (request != null)
                {
                    SID = request.SID;
                }

                // A zero or negative interval is logged and leaves the timer stopped.
                if (request.PingInterval <= 0)
                {
                    s_Logger.LogWarning(string.Format("Invalid open parameters {0}: {1} ", _ws.Url.Host, request.PingInterval));
                    return;
                }

                // System.Timers.Timer intervals are in milliseconds, so a pingInterval of 25000
                // gives a send every 25 s.
                _keepAliveTimer.Interval = request.PingInterval;
                _keepAliveTimer.Start();
                // One keepalive is sent at once instead of after a full interval.
                OnKeepAliceTimerElapsed(null, null);
            }
            catch (Exception)
            { }
        }

        private void OnCloseMessageIOConnetion(Message closeMessage)
        {
            try
            {
                s_Logger.LogInfo(string.Format("OnCloseMessage {0}: {1}", _ws.Url.Host, closeMessage.Data));
                if (_ws != null)
                {
                    // Only starts the close; the notification comes when the WebSocket raises
                    // OnClose.
                    _ws.CloseAsync();
                }
            }
            catch (Exception)
            { }
        }

        // Timer task
        private void OnKeepAliceTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                lock (this)
                { 
                    if (_ws == null)
                    {
                        return;
                    }

                    // Sends the text "2" with an empty completion callback, so the result of the
                    // send is ignored.
                    _ws.SendAsync("2", new Action<bool>((bool success) => { }));
                }
            }
            catch (Exception)
            { }
        }

        private void CloseWS()
        {
            try
            {
                // The timer is stopped first, so no keepalive is queued on a socket that is
                // closing.
                StopTimer();

                if (_ws != null)
                {
                    _ws.CloseAsync();
                }
            }
            catch (Exception)
            { }
        }

        private void HandleMessage(Message message)
        {
            switch (message.Type)
            {
                case PacketType.CONNECT:
                    // Set before OnConnected fires, so handlers already see Connected as true when
                    // the transport is open.
                    _connectedToServer = true;
                    if (OnConnected != null)
                    {
                        OnConnected(this, new MessageEventArgs(message));
                    }
                    return;
                case PacketType.ERROR:
                    // An error packet ends the connection.
                    this.OnErrorMessage(message);
                    return;

                // the wrapper only accepts/supports these packet types
                case PacketType.EVENT:
                case PacketType.ACK:
                // Only these types reach OnMessage subscribers.
                case PacketType.BINARY_EVENT:
                case PacketType.BINARY_ACK:
                    NotifyMessage(message);
                    return;

                // DISCONNECT and unknown types are dropped without an event.
                case PacketType.DISCONNECT:
                    default: 
                    break;
            }
        }

        private void OnErrorMessage(Message message)
        {
            // Notifies before closing, so the close event that later arrives from the socket finds
            // the guard set and stays silent; the packet data becomes the Error.
            this.OnConnectionClosed("server error", message.Data);
            this.CloseWS();
        }

        #endregion

        #region notify event
        private void NotifyMessage(Message message)
        {
            if (OnMessage != null)
            {
                OnMessage(this, new MessageEventArgs(message));
            }
        }

        private void NotfiyConnectionClosed(bool connectionFailure, string reason, string error = null, Exception exception = null)
        {
            _didNotfiyClosed = true;

            // WasConnected reflects only the transport stage, while the connectionFailure argument
            // also checks for the CONNECT packet.
            var args = new CloseEventArgs()
            {
                WasConnected = _connectedWS,
                Reason = reason,
                Error = error,
                Exception = exception
            };

            if (connectionFailure)
            {
                if (OnConnectionFailure != null)
                {
                    OnConnectionFailure(this, args);
                }
            }
            else
            {
                if (OnDisconnected != null)
                {
                    OnDisconnected(this, args);
                }
            }
        }
        #endregion

        public event EventHandler<MessageEventArgs> OnMessage;
        public event EventHandler<MessageEventArgs> OnConnected;
        public event EventHandler<CloseEventArgs> OnConnectionFailure;
        public event EventHandler<CloseEventArgs> OnDisconnected;

        public void Dispose()
        {
            // The event fields are nulled below, so a close that completes after they are cleared
            // reaches no subscriber.
            CloseWS();
            if (_ws != null)
            {
                _ws.OnOpen -= WSOnOpen;
                _ws.OnClose -= WSOnClose;
                _ws.OnError -= WSOnError;

                _ws.OnMessage -= WSOnMessage;
            }

            SID = string.Empty;
            _ws = null;
            OnMessage = null;
            OnConnected = null;
            OnConnectionFailure = null;
            OnDisconnected = null;
        }
    }
}
