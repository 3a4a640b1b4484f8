namespace IxneVia.Client.CommonUtils.Web.SocketIO.Protocol
{
    /// <summary>
    /// The Engine.IO packet id, the first digit of a message.
    /// </summary>
    public enum PacketId
    {
        Unknown = -1,
        Open = 0,
        Close = 1,
        Ping = 2,
        Pong = 3,
        Message = 4,
        Upgrade = 5,
        Noop = 6
    }

    /// <summary>
    /// The Socket.IO packet type, the digit after a Message id.
    /// </summary>
    public enum PacketType
    {
        NONE = -1,
        CONNECT = 0,
        DISCONNECT = 1,
        EVENT = 2,
        ACK = 3,
        ERROR = 4,
        BINARY_EVENT = 5,
        BINARY_ACK = 6
    }
}
