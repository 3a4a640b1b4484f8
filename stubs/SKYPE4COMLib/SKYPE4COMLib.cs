// Stand-in for SKYPE4COMLib, the COM interop of Skype4COM (the automation library of the Skype
// desktop client). Only the members the client calls. Skype4COM is not registered here, so creating
// SkypeClass fails the way the real one does when the library is missing (COMException,
// REGDB_E_CLASSNOTREG); the client then reports Skype as not available. The collections the client
// builds itself (users, participants, commands) are plain lists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SKYPE4COMLib
{
    public enum TAttachmentStatus { apiAttachUnknown = -1, apiAttachSuccess = 0, apiAttachPendingAuthorization = 1, apiAttachRefused = 2, apiAttachNotAvailable = 3, apiAttachAvailable = 4 }
    public enum TConnectionStatus { conUnknown = -1, conOffline = 0, conConnecting = 1, conPausing = 2, conOnline = 3 }
    public enum TOnlineStatus { olsUnknown = -1, olsOffline = 0, olsOnline = 1, olsAway = 2, olsNotAvailable = 3, olsDoNotDisturb = 4, olsSkypeOut = 5, olsSkypeMe = 6 }
    public enum TUserSex { usexUnknown = -1, usexMale = 0, usexFemale = 1 }
    public enum TCallStatus { clsUnknown = -1, clsUnplaced = 0, clsRouting = 1, clsEarlyMedia = 2, clsFailed = 3, clsRinging = 4, clsInProgress = 5, clsOnHold = 6, clsFinished = 7, clsMissed = 8, clsRefused = 9, clsBusy = 10, clsCancelled = 11, clsLocalHold = 12, clsRemoteHold = 13 }
    public enum TCallType { cltUnknown = -1, cltIncomingPSTN = 0, cltOutgoingPSTN = 1, cltIncomingP2P = 2, cltOutgoingP2P = 3 }
    public enum TChatMessageStatus { cmsUnknown = -1, cmsSending = 0, cmsSent = 1, cmsReceived = 2, cmsRead = 3 }
    public enum TChatMessageType { cmeUnknown = -1, cmeCreatedChatWith = 0, cmeSawMembers = 1, cmeAddedMembers = 2, cmeSetTopic = 3, cmeSaid = 4, cmeLeft = 5, cmeEmoted = 6 }
    public enum TGroupType { grpCustomGroup = 0, grpAllUsers = 1, grpAllFriends = 2, grpSkypeFriends = 3, grpSkypeOutFriends = 4, grpOnlineFriends = 5, grpPendingAuthorizationFriends = 6, grpRecentlyContactedUsers = 7, grpUsersWaitingMyAuthorization = 8, grpUsersAuthorizedByMe = 9, grpUsersBlockedByMe = 10, grpUngroupedFriends = 11, grpSharedGroup = 12, grpProposedSharedGroup = 13 }

    public interface IUser
    {
        string Handle { get; }
        string FullName { get; }
        string DisplayName { get; }
        TOnlineStatus OnlineStatus { get; }
        TUserSex Sex { get; }
        string MoodText { get; }
        bool IsSkypeOutContact { get; }
    }

    public interface User : IUser { }

    public interface UserCollection : IEnumerable
    {
        int Count { get; }
        void Add(User user);
    }

    public class UserCollectionClass : List<User>, UserCollection { }

    public interface IParticipant
    {
        string Handle { get; }
    }

    public interface ParticipantCollection : IEnumerable
    {
        int Count { get; }
    }

    public class ParticipantCollectionClass : List<IParticipant>, ParticipantCollection { }

    public interface ICall
    {
        int Id { get; }
        TCallStatus Status { get; }
        TCallType Type { get; }
        string PartnerHandle { get; }
        string PartnerDisplayName { get; }
        ParticipantCollection Participants { get; }
        void Answer();
        void Hold();
        void Resume();
        void Finish();
        void Join(int id);
    }

    public interface Call : ICall { }

    public interface CallCollection : IEnumerable
    {
        int Count { get; }
    }

    public interface ChatMessage
    {
        int Id { get; }
        string Body { get; }
        string FromHandle { get; }
        string FromDisplayName { get; }
        DateTime Timestamp { get; }
        TChatMessageType Type { get; }
        TChatMessageStatus Status { get; }
        Chat Chat { get; }
        User Sender { get; }
        bool Seen { get; set; }
    }

    public interface ChatMessageCollection : IEnumerable
    {
    }

    public interface Chat
    {
        string Name { get; }
        string Topic { get; }
        string FriendlyName { get; }
        UserCollection Members { get; }
        ChatMessageCollection Messages { get; }
        ChatMessage SendMessage(string messageText);
    }

    public interface ChatCollection : IEnumerable
    {
    }

    public interface IGroup
    {
        TGroupType Type { get; }
    }

    public interface GroupCollection : IEnumerable
    {
    }

    public interface Command
    {
        string Command { get; set; }
        string Expected { get; set; }
        string Reply { get; set; }
        bool Blocking { get; set; }
        int Timeout { get; set; }
    }

    /// <summary>A command the client fills in and hands to ISkype.SendCommand.</summary>
    public class CommandClass : Command
    {
        string Command.Command { get; set; }
        public string Expected { get; set; }
        public string Reply { get; set; }
        public bool Blocking { get; set; }
        public int Timeout { get; set; }
    }

    public interface IClient
    {
        void Start(bool Minimized = false, bool Nosplash = false);
    }

    public interface IConversion
    {
        string ChatMessageTypeToText(TChatMessageType type);
        string ChatMessageStatusToText(TChatMessageStatus status);
        string AttachmentStatusToText(TAttachmentStatus status);
    }

    public interface IProfile
    {
        string MoodText { get; set; }
    }

    /// <summary>The users by handle, as the COM indexed property User[handle] reads them.</summary>
    public interface UserIndex
    {
        User this[string handle] { get; }
    }

    public delegate void _ISkypeEvents_AttachmentStatusEventHandler(TAttachmentStatus Status);
    public delegate void _ISkypeEvents_SilentModeStatusChangedEventHandler(bool Silent);
    public delegate void _ISkypeEvents_UserAuthorizationRequestReceivedEventHandler(User pUser);
    public delegate void _ISkypeEvents_OnlineStatusEventHandler(User pUser, TOnlineStatus Status);
    public delegate void _ISkypeEvents_MessageStatusEventHandler(ChatMessage pMessage, TChatMessageStatus Status);
    public delegate void _ISkypeEvents_ReplyEventHandler(Command pCommand);
    public delegate void _ISkypeEvents_CallStatusEventHandler(Call pCall, TCallStatus Status);

    public interface _ISkypeEvents_Event
    {
        event _ISkypeEvents_AttachmentStatusEventHandler AttachmentStatus;
        event _ISkypeEvents_SilentModeStatusChangedEventHandler SilentModeStatusChanged;
        event _ISkypeEvents_UserAuthorizationRequestReceivedEventHandler UserAuthorizationRequestReceived;
        event _ISkypeEvents_OnlineStatusEventHandler OnlineStatus;
        event _ISkypeEvents_MessageStatusEventHandler MessageStatus;
        event _ISkypeEvents_ReplyEventHandler Reply;
        event _ISkypeEvents_CallStatusEventHandler CallStatus;
    }

    public interface ISkype
    {
        TAttachmentStatus AttachmentStatus { get; }
        TConnectionStatus ConnectionStatus { get; }
        string Version { get; }
        bool SilentMode { get; set; }
        bool Mute { get; set; }
        int Timeout { get; set; }
        User CurrentUser { get; }
        IProfile CurrentUserProfile { get; }
        IClient Client { get; }
        IConversion Convert { get; }
        UserIndex User { get; }
        UserCollection Friends { get; }
        CallCollection ActiveCalls { get; }
        ChatCollection Chats { get; }
        GroupCollection Groups { get; }
        void Attach(int Protocol = 5, bool Wait = true);
        void SendCommand(Command pCommand);
        Call PlaceCall(string Target, string Target2 = "", string Target3 = "", string Target4 = "");
        Call get_Call(int Id);
        Chat CreateChatMultiple(UserCollection pMembers);
    }

    public interface Skype : ISkype, _ISkypeEvents_Event { }

    /// <summary>
    /// The Skype4COM automation object. Skype4COM is not registered here, so it can't be created.
    /// </summary>
    public class SkypeClass : Skype
    {
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        public SkypeClass()
        {
            throw new COMException("Skype4COM is not registered on this machine.", REGDB_E_CLASSNOTREG);
        }

        private static Exception NotRegistered() { return new COMException("Skype4COM is not registered on this machine.", REGDB_E_CLASSNOTREG); }

        public event _ISkypeEvents_AttachmentStatusEventHandler AttachmentStatus { add { throw NotRegistered(); } remove { } }
        public event _ISkypeEvents_SilentModeStatusChangedEventHandler SilentModeStatusChanged { add { throw NotRegistered(); } remove { } }
        public event _ISkypeEvents_UserAuthorizationRequestReceivedEventHandler UserAuthorizationRequestReceived { add { throw NotRegistered(); } remove { } }
        public event _ISkypeEvents_OnlineStatusEventHandler OnlineStatus { add { throw NotRegistered(); } remove { } }
        public event _ISkypeEvents_MessageStatusEventHandler MessageStatus { add { throw NotRegistered(); } remove { } }
        public event _ISkypeEvents_ReplyEventHandler Reply { add { throw NotRegistered(); } remove { } }
        public event _ISkypeEvents_CallStatusEventHandler CallStatus { add { throw NotRegistered(); } remove { } }

        TAttachmentStatus ISkype.AttachmentStatus => throw NotRegistered();
        public TConnectionStatus ConnectionStatus => throw NotRegistered();
        public string Version => throw NotRegistered();
        public bool SilentMode { get => throw NotRegistered(); set => throw NotRegistered(); }
        public bool Mute { get => throw NotRegistered(); set => throw NotRegistered(); }
        public int Timeout { get => throw NotRegistered(); set => throw NotRegistered(); }
        public User CurrentUser => throw NotRegistered();
        public IProfile CurrentUserProfile => throw NotRegistered();
        public IClient Client => throw NotRegistered();
        public IConversion Convert => throw NotRegistered();
        public UserIndex User => throw NotRegistered();
        public UserCollection Friends => throw NotRegistered();
        public CallCollection ActiveCalls => throw NotRegistered();
        public ChatCollection Chats => throw NotRegistered();
        public GroupCollection Groups => throw NotRegistered();
        public void Attach(int Protocol = 5, bool Wait = true) { throw NotRegistered(); }
        public void SendCommand(Command pCommand) { throw NotRegistered(); }
        public Call PlaceCall(string Target, string Target2 = "", string Target3 = "", string Target4 = "") { throw NotRegistered(); }
        public Call get_Call(int Id) { throw NotRegistered(); }
        public Chat CreateChatMultiple(UserCollection pMembers) { throw NotRegistered(); }
    }
}
