/*
 * Event payloads raised by WebSocketIO. MessageEventArgs wraps a parsed Message for connect and
 * data events. CloseEventArgs reports whether the transport had opened, plus the close reason,
 * error text and exception.
 */
using System;
using IxneVia.Client.CommonUtils.Web.SocketIO.Protocol;

namespace IxneVia.Client.CommonUtils.Web.SocketIO
{
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(Message message)
        {
            Message = message;
        }

        public Message Message { get; private set; }
    }

    public class CloseEventArgs : EventArgs
    {
        public bool WasConnected { get; internal set; }

        public string Reason { get; internal set; }

        public string Error { get; internal set; }

        public Exception Exception { get; internal set; }
    }
}
