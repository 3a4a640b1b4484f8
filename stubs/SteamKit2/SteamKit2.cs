// Stand-in for SteamKit2, the client library of the Steam network. Only the members the client
// calls. The Steam servers can't be reached here: Connect queues a DisconnectedCallback, LogOn
// queues a LoggedOnCallback with EResult.ServiceUnavailable, and the friends list stays empty.
// Callbacks are queued and read back through GetCallback like the real library's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace SteamKit2
{
    public enum EResult
    {
        Invalid = 0,
        OK = 1,
        ServiceUnavailable = 20,
        AlreadyLoggedInElsewhere = 34,
        AccountLogonDenied = 63,
        InvalidLoginAuthCode = 65,
    }

    public enum EPersonaState { Offline = 0, Online = 1, Busy = 2, Away = 3, Snooze = 4 }

    public enum EChatEntryType { Invalid = 0, ChatMsg = 1, Typing = 2 }

    public enum EFriendRelationship { None = 0, Blocked = 1, RequestRecipient = 2, Friend = 3 }

    [Flags]
    public enum EClientPersonaStateFlag { Status = 1, PlayerName = 2, GameExtraInfo = 16 }

    public sealed class SteamID : IEquatable<SteamID>
    {
        private readonly ulong m_Value;

        public SteamID(ulong value) { m_Value = value; }

        /// <summary>Reads the form ToString writes.</summary>
        public SteamID(string value) : this(ulong.Parse(value)) { }

        public static implicit operator ulong(SteamID id) { return id.m_Value; }
        public static implicit operator SteamID(ulong value) { return new SteamID(value); }

        public bool Equals(SteamID other) { return !ReferenceEquals(other, null) && other.m_Value == m_Value; }
        public override bool Equals(object obj) { return Equals(obj as SteamID); }
        public override int GetHashCode() { return m_Value.GetHashCode(); }
        public override string ToString() { return m_Value.ToString(); }

        public static bool operator ==(SteamID a, SteamID b) { return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b)); }
        public static bool operator !=(SteamID a, SteamID b) { return !(a == b); }
    }

    public static class CryptoHelper
    {
        public static byte[] SHAHash(byte[] input)
        {
            using (var sha = SHA1.Create())
            {
                return sha.ComputeHash(input);
            }
        }
    }

    public interface IPacketMsg
    {
        uint MsgType { get; }
    }

    public abstract class CallbackMsg
    {
        public bool IsType<T>() where T : CallbackMsg { return this is T; }
    }

    public abstract class ClientMsgHandler
    {
        protected SteamClient Client { get; private set; }

        internal void Setup(SteamClient client) { Client = client; }

        public abstract void HandleMsg(IPacketMsg packetMsg);
    }

    public class SteamClient
    {
        private readonly Queue<CallbackMsg> m_Callbacks = new Queue<CallbackMsg>();
        private readonly List<ClientMsgHandler> m_Handlers = new List<ClientMsgHandler>();

        public sealed class ConnectedCallback : CallbackMsg { public EResult Result { get; internal set; } }
        public sealed class DisconnectedCallback : CallbackMsg { }
        public sealed class JobCallback<T> : CallbackMsg where T : CallbackMsg
        {
            public ulong JobID { get; internal set; }
            public T Callback { get; internal set; }
        }

        public SteamClient(ProtocolType protocol)
        {
            AddHandler(new SteamUser());
            AddHandler(new SteamFriends());
        }

        public bool IsConnected { get; private set; }

        public void AddHandler(ClientMsgHandler handler)
        {
            handler.Setup(this);
            m_Handlers.Add(handler);
        }

        public T GetHandler<T>() where T : ClientMsgHandler
        {
            return m_Handlers.OfType<T>().FirstOrDefault();
        }

        /// <summary>No Steam server is reachable: the attempt ends in a disconnect.</summary>
        public void Connect()
        {
            IsConnected = false;
            PostCallback(new DisconnectedCallback());
            OnClientDisconnected();
        }

        public void Disconnect()
        {
            if (IsConnected)
            {
                IsConnected = false;
                PostCallback(new DisconnectedCallback());
                OnClientDisconnected();
            }
        }

        protected virtual void OnClientDisconnected() { }

        internal void PostCallback(CallbackMsg msg)
        {
            lock (m_Callbacks) m_Callbacks.Enqueue(msg);
        }

        /// <summary>Takes the next queued callback when freeLast, else peeks; null when none.</summary>
        public CallbackMsg GetCallback(bool freeLast = false)
        {
            lock (m_Callbacks)
            {
                if (m_Callbacks.Count == 0) return null;
                return freeLast ? m_Callbacks.Dequeue() : m_Callbacks.Peek();
            }
        }
    }

    public sealed class SteamUser : ClientMsgHandler
    {
        public sealed class LogOnDetails
        {
            public string Username { get; set; }
            public string Password { get; set; }
            public string AuthCode { get; set; }
            public uint AccountInstance { get; set; }
            public byte[] SentryFileHash { get; set; }
        }

        public sealed class MachineAuthDetails
        {
            public ulong JobID { get; set; }
            public string FileName { get; set; }
            public int BytesWritten { get; set; }
            public int FileSize { get; set; }
            public int Offset { get; set; }
            public EResult Result { get; set; }
            public int LastError { get; set; }
            public string OneTimePassword { get; set; }
            public byte[] SentryFileHash { get; set; }
        }

        public sealed class LoggedOnCallback : CallbackMsg
        {
            public EResult Result { get; internal set; }
            public SteamID ClientSteamID { get; internal set; }
        }

        public sealed class LoggedOffCallback : CallbackMsg { public EResult Result { get; internal set; } }

        public sealed class LoginKeyCallback : CallbackMsg { public string LoginKey { get; internal set; } }

        public sealed class UpdateMachineAuthCallback : CallbackMsg
        {
            public byte[] Data { get; internal set; }
            public int BytesToWrite { get; internal set; }
            public int Offset { get; internal set; }
            public string FileName { get; internal set; }
            public string OneTimePassword { get; internal set; }
        }

        public SteamID SteamID { get; private set; }

        public void LogOn(LogOnDetails details)
        {
            if (details == null) throw new ArgumentNullException(nameof(details));
            Client.PostCallback(new LoggedOnCallback { Result = EResult.ServiceUnavailable });
        }

        public void LogOff()
        {
            SteamID = null;
        }

        public void SendMachineAuthResponse(MachineAuthDetails details)
        {
            if (details == null) throw new ArgumentNullException(nameof(details));
        }

        public override void HandleMsg(IPacketMsg packetMsg) { }
    }

    public sealed class SteamFriends : ClientMsgHandler
    {
        private readonly List<SteamID> m_Friends = new List<SteamID>();

        public sealed class FriendsListCallback : CallbackMsg { public bool Incremental { get; internal set; } }

        public sealed class PersonaStateCallback : CallbackMsg
        {
            public SteamID FriendID { get; internal set; }
            public EClientPersonaStateFlag StatusFlags { get; internal set; }
            public byte[] AvatarHash { get; internal set; }
        }

        public sealed class FriendMsgCallback : CallbackMsg
        {
            public SteamID Sender { get; internal set; }
            public EChatEntryType EntryType { get; internal set; }
            public string Message { get; internal set; }
        }

        public int GetFriendCount() { return m_Friends.Count; }
        public SteamID GetFriendByIndex(int index) { return m_Friends[index]; }
        public EFriendRelationship GetFriendRelationship(SteamID id) { return m_Friends.Contains(id) ? EFriendRelationship.Friend : EFriendRelationship.None; }
        public EPersonaState GetFriendPersonaState(SteamID id) { return EPersonaState.Offline; }
        public string GetFriendPersonaName(SteamID id) { return "[unknown]"; }
        public string GetFriendGamePlayedName(SteamID id) { return null; }
        public void SetPersonaState(EPersonaState state) { }

        public void SendChatMessage(SteamID target, EChatEntryType type, string message)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
        }

        public override void HandleMsg(IPacketMsg packetMsg) { }
    }
}

namespace SteamKit2.Internal
{
    /// <summary>A message packet from the Steam network, as handed to the message handlers.</summary>
    public sealed class PacketMsg : IPacketMsg
    {
        public PacketMsg(uint msgType) { MsgType = msgType; }

        public uint MsgType { get; private set; }
    }
}
