using System;

namespace IxneVia.Client.CommonUtils.Web.SocketIO
{
    /// <summary>
    /// A Socket.IO connection over a web socket.
    /// </summary>
    public interface IWebSocketIO : IDisposable
    {
        bool Connected { get; }
        string SID { get; }
        bool Connect();
        void Close();
        event EventHandler<MessageEventArgs> OnMessage;
        event EventHandler<MessageEventArgs> OnConnected;
        event EventHandler<CloseEventArgs> OnConnectionFailure;
        event EventHandler<CloseEventArgs> OnDisconnected;
    }
}
