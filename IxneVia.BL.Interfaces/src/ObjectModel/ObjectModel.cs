/*
 * Interfaces for accounts, chat messages and chat rooms across connected services. ICSAccount
 * holds what every account has: its service, id, display name, mood, online status, avatar and
 * profile time. Other interfaces extend it by capability: ICallable adds voice calls,
 * IVideoCallable adds video on top of that, IBuddy adds buddy list state and IChattable adds a
 * chat service. An IChatRoom keeps its participants and its messages keyed by int, and raises
 * events when a message arrives, when the other party creates the room and when the unread count
 * changes. The two enums at the end give extra names to shared values.
 */
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using System;
using System.ComponentModel;
using IxneVia.BL.Interfaces.EventArgs;

namespace IxneVia.BL.Interfaces.ObjectModel
{
    public interface ICSAccount : INotifyPropertyChanged, IUniqueListableObject
    {

        IAccountService Service { get; }
        string AccountID { get; }
        string DisplayName { get; set; }
        string MoodText { get; set; }
        eOnlineStatus OnlineStatus { get; }
        bool IsOffline { get; }
        IAvatar Avatar { get; }
        /// <summary>
        /// Nullable, so callers must handle an account that has no profile update time.
        /// </summary>
        DateTime? ProfileUpdateTime { get; }
    }

    public interface ICallable : ICSAccount
    {
        event EventHandler VoiceCallStatusChanged;
        IVoiceCallService VoiceCallService { get; }
        eVoiceCallStatus VoiceCallStatus { get; set; }
        eCallableStatuses StatusInConference { get; set; }
    }

    public interface IVideoCallable : ICallable
    {
        IVideoCallService VideoService { get; }
        eWebCamStatuses WebCamStatuses { get; }
    }

    public interface IBuddy : ICSAccount
    {
        IBuddiesService BuddiesService { get; }
        string ReceivedAuthRequest { get; }
        eBuddyStatus BuddyStatus { get; set; }
        bool PendingAuthorization { get; set; }
    }

    public interface IChattable : ICSAccount
    {
        IChatService ChatService { get; }
    }

    public interface IChatMessage : INotifyPropertyChanged, IUniqueObject
    {
        IChatRoom ChatRoom { get; }
        string FromDisplayName { get; }
        string Text { get; set; }
        IChattable Sender { get; }
        string SenderID { get; }
        eChatMessageStatus Status { get; set; }
        eTypingState TypingState { get; set; }
        DateTime Timestamp { get; }
        string FormattedTimeStamp { get; }
        string FormattedStringToDisplay { get; }
        eChatMessageDisplayFormat DisplayFormat { get; set; }
        /// <summary>
        /// Write-only: a message can be marked through this property, but there is no getter to
        /// read the flag back.
        /// </summary>
        bool Seen { set; }
        int ExtraMessagesCount { get; set; }
    }

    public interface IChatRoom : IUniqueObject, INotifyPropertyChanged
    {
        event EventHandler<ChatMessageEventArgs> ChatRoomCreatedByOtherParty;
        event EventHandler<ChatRoomEventArgs> NumberOfNewMessagesChanged;
        event EventHandler<ChatMessageEventArgs> MessageReceived;

        IChatService ChatService { get; }
        BOCDictionary<IChattable> Participants { get; }
        /// <summary>
        /// Messages are keyed by an int rather than by the message object itself.
        /// </summary>
        BOCDictionary<int, IChatMessage> Messages { get; }
        string FriendlyName { get; }
        eOnlineStatus OnlineStatus { get; }

        void SetTypingState(eTypingState i_TypingState);

        IChatMessage SendMessage(string i_Message);
        void SetTopic(string i_Topic);
        void Join();
        void AddMembers(BOCDictionary<IChattable> i_ParticipantsToAdd);
        void Kick(string Handle);
        void KickBan(string Handle);
        void Leave();
        void Close();
        /// <summary>
        /// Checks the room against a given set of participants, so a caller can find an existing
        /// room for the same people instead of creating another.
        /// </summary>
        bool IsComposedBy(BOCDictionary<IChattable> i_Participants);
        bool IsActive { get; set; }
        bool IsVisible { get; set; }
        bool IsChatWindowFocused { get; set; }
        bool HasNewMessages { get; }
        int NumberOfNewMessages { get; }

        /// <summary>
        /// These two handlers and ResetSingleUnseenMessage are entry points the room exposes for
        /// status, typing and unseen-count updates.
        /// </summary>
        void HandleMessageStatusChanged(IChatMessage i_Message);

        void HandleTypingStateChanged(eTypingState i_TypingState, IChattable i_Buddy);

        void ResetSingleUnseenMessage();
    }

    /// <summary>
    /// Only three values exist: NotTyping, EndedMessage and STOPPED_TYPING all equal Idle (0),
    /// STARTED_TYPING equals Typing (1) and Stopped equals Typed (2). So Stopped == Typed is true,
    /// and ToString on 2 may print either name.
    /// </summary>
    public enum eTypingState
    {
        Idle,
        Typing,
        Typed,
        NotTyping = Idle,
        EndedMessage = Idle,
        STOPPED_TYPING = Idle,
        STARTED_TYPING = Typing,
        Stopped = Typed
    }

    /// <summary>
    /// DefaultFormat and Message both equal MessageWithHeader (0), so a message with no format set
    /// is shown with a header.
    /// </summary>
    public enum eChatMessageDisplayFormat
    {
        MessageWithHeader,
        MessageWithoutHeader,
        DefaultFormat = MessageWithHeader,
        Message = MessageWithHeader
    }
}
