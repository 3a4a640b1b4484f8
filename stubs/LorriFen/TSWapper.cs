// Stand-in for the LorriFen TeamSpeak 3 helper: a COM object that finds, starts and talks to a
// TeamSpeak 3 client through its plugin. Only the members the client calls. No TeamSpeak client is
// installed here: it reports no install, no running client, and an error code for every request,
// and raises no events.
using System;

namespace LorriFen
{
    public interface TSServerInfo
    {
        ulong serverId { get; }
        ulong ChannelId { get; }
        ulong ClientId { get; }
        string ClientName { get; }
        string ServerName { get; }
        string ChannelName { get; }
    }

    public interface TSClientInfo
    {
        ulong serverId { get; }
        uint Id { get; }
        string Name { get; }
        uint TalkPower { get; }
        bool IsAway { get; }
        bool InputMuted { get; }
        bool OutputMuted { get; }
    }

    public interface ClientListResult
    {
        uint count { get; }
        TSClientInfo this[int index] { get; }
    }

    public class TSWapper
    {
        /// <summary>The TeamSpeak client API's "not connected" error, answered to every request.</summary>
        public const int ERROR_not_connected = 0x0704;

        public event Action<ulong, ulong, bool, bool> OnTalkStatusChangeEvent;
        public event Action<ulong, short, ulong, ulong, string, string> OnTextMessageEvent;
        public event Action<ulong, ulong, ulong, ulong, string, string> OnClientMoveEvent;
        public event Action<TSServerInfo> OnServerConnected;
        public event Action<ulong> OnServerDisconnected;
        public event Action<ulong, ulong, string, string> OnClientPokeEvent;
        public event Action<TSClientInfo> OnClientUpdated;
        public event Action<ClientListResult> OnChannelClientList;
        public event Action<TSServerInfo> OnRequestServerInfo;
        public event Action<bool, ulong, string> OnConnectedToClient;
        public event Action OnTSConnectionLost;

        public string GetTSBinLocation() { return string.Empty; }
        public int RunClient(bool inGame) { return ERROR_not_connected; }
        public bool IsClientRunning() { return false; }
        public int InitializeTSConnection(uint processHandle, bool inGame) { return ERROR_not_connected; }
        public int RequestServerInfo(ulong serverId) { return ERROR_not_connected; }
        public int RequestChannelClientList(ulong serverId, ulong channelId) { return ERROR_not_connected; }
        public int RequestClientInfo(ulong serverId, ulong clientId) { return ERROR_not_connected; }
        public int SendClientTextMessage(ulong serverId, ulong clientId, string message) { return ERROR_not_connected; }
        public int SendChannelTextMessage(ulong serverId, ulong channelId, string message) { return ERROR_not_connected; }
        public int SendServerTextMessage(ulong serverId, string message) { return ERROR_not_connected; }
    }
}
