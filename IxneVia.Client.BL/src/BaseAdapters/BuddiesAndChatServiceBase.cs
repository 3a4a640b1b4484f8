/*
 * Provides a shared base for account services that combine a buddy list with chat, exposing
 * notification events, chat-room and buddy collections, and default or abstract operations.
 * Derived services raise events through the protected on… methods, which pass them to subscribers
 * with this object as sender. Chat rooms are kept in a collection this class owns, while the buddy
 * list is read from the model, which must be a BACBaseModel. The status and game setters do
 * nothing by default; chat creation, buddy loading, account lookup and authorization must be
 * supplied by each derived service.
 */
using System;

using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.BL.BaseAdapters
{
    public abstract class BuddiesAndChatServiceBase : AccountServiceBase, IxneVia.BL.Interfaces.AccountServices.IChatService, IxneVia.BL.Interfaces.AccountServices.IBuddiesService, IxneVia.BL.Interfaces.AccountServices.IAccountService
    {
        #region Events
        public event EventHandler<ChatMessageEventArgs> IncomingChatRoomCreated;
        /// <summary>
        /// When all three events have no subscribers, it sets one of them to null again, so no
        /// observable state changes.
        /// </summary>
        protected void TO_AVOID_WRANINGS()
        {
            if (AsyncSearchForAccountsFinished == null && IncomingChatRoomCreated == null && Notification_FriendRequestEvent == null)
            {
                Notification_FriendRequestEvent = null;
            }
        }
        public event EventHandler<AccountsEventArgs> AsyncSearchForAccountsFinished;

        public event EventHandler<AccountEventArgs> Notification_FriendRequestHandeledEvent;
        /// <summary>
        /// Each on… raiser checks for subscribers first, because invoking a null event delegate
        /// would throw NullReferenceException; with no subscribers the notification is dropped.
        /// </summary>
        protected void onNotification_FriendRequestHandeledEvent(AccountEventArgs i_Args)
        {
            if (Notification_FriendRequestHandeledEvent != null)
            {
                Notification_FriendRequestHandeledEvent(this, i_Args);
            }
        }
        public event EventHandler<AccountEventArgs> Notification_FriendRequestEvent;
        protected void onNotification_FriendRequestEvent(AccountEventArgs i_Args)
        {
            if (Notification_FriendRequestEvent != null)
            {
                Notification_FriendRequestEvent(this, i_Args);
            }
        }
        public event EventHandler<AccountEventArgs> Notification_FriendStatusChanged;
        protected void onNotification_FriendStatusChanged(AccountEventArgs i_Args)
        {
            if (Notification_FriendStatusChanged != null)
            {
                Notification_FriendStatusChanged(this, i_Args);
            }
        }
        public event EventHandler<AccountEventArgs> Notification_FriendBecomesOnline;
        protected void onNotification_FriendBecomesOnline(AccountEventArgs i_Args)
        {
            if (Notification_FriendBecomesOnline != null) {
                Notification_FriendBecomesOnline(this, i_Args);
            }
        }
        public event EventHandler<BuddyCurrentlyPlayingEventArgs> BuddyStartedPlaying;
        protected void onBuddyStartedPlaying(BuddyCurrentlyPlayingEventArgs i_Args)
        {
            if (BuddyStartedPlaying != null)
            {
                BuddyStartedPlaying(this, i_Args);
            }
        }
        public event EventHandler<AccountEventArgs> BuddyStoppedPlaying;

        protected void onBuddyStoppedPlaying(AccountEventArgs i_Args)
        {
            if (BuddyStoppedPlaying != null)
            {
                BuddyStoppedPlaying(this, i_Args);
            }
        }
        public event EventHandler<BuddyCurrentlyStreamingEventArgs> BuddyStartedStreaming;
        protected void onBuddyStartedStreaming(BuddyCurrentlyStreamingEventArgs i_Args)
        {
            if (BuddyStartedStreaming != null)
            {
                BuddyStartedStreaming(this, i_Args);
            }
        }
        public event EventHandler<AccountEventArgs> BuddyStoppedStreaming;
        protected void onBuddyStoppedStreaming(AccountEventArgs i_Args)
        {
            if (BuddyStoppedStreaming != null)
            {
                BuddyStoppedStreaming(this, i_Args);
            }
        }
        #endregion
        #region Public properties
        /// <summary>
        /// Uses as, so this yields null instead of throwing when the logged-in user does not
        /// implement IChattable.
        /// </summary>
        public IChattable ChattableLoggedInUser
        {
            get
            {
                return Model.LoggedInUser as IChattable;
            }
        }
        public BOCDictionary<IChatRoom> ChatRooms
        {
            get
            {
                return m_ChatRooms;
            }
        }
        /// <summary>
        /// Readonly keeps the same collection instance for the object's lifetime; ChatRooms hands
        /// out that instance, so callers change its contents directly.
        /// </summary>
        readonly BOCDictionary<IChatRoom> m_ChatRooms = new BOCDictionary<IChatRoom>();


        public BOCDictionary<ICSAccount> m_BuddiesWaitingForMyAuthorization;
        /// <summary>
        /// Returns the public field as is, so callers see whatever was last assigned to it,
        /// including null.
        /// </summary>
        public BOCDictionary<ICSAccount> BuddiesWaitingForMyAuthorization
        {
            get
            {
                return m_BuddiesWaitingForMyAuthorization;
            }
        }
        public BOCDictionary<ICSAccount> Buddies
        {
            get
            {
                // The direct cast throws InvalidCastException if Model is not a BACBaseModel; a
                // null Model makes the member access throw NullReferenceException.
                return ((BACBaseModel)Model).Buddies;
            }
        }
        #endregion
        #region Public methods

        /// <summary>
        /// These four defaults do nothing, so a service that does not override them ignores friend
        /// requests, status changes and game changes without error.
        /// </summary>
        public virtual void SendFriendshipRequest(string i_AccountId, string i_PersonalMessage)
        {
        }

        public virtual void SetOnlineStatus(eOnlineStatus i_OnlineStatus)
        {
        }

        public virtual void SetCurrentlyPlayedGame(string i_GameTitle)
        {
        }

        public virtual void ResetCurrentlyPlayedGame()
        {
        }
        /// <summary>
        /// The remaining operations are abstract, so each concrete service must implement chat room
        /// and message creation, asynchronous buddy loading, account lookup, and granting or
        /// denying buddy authorization.
        /// </summary>
        public abstract IChatRoom CreateChatRoom(BOCDictionary<IChattable> i_TargetAccounts, bool i_AddToChatRooms);
        public abstract IChatMessage CreateChatMessage(string i_Message, IChatRoom i_ChatRoom, IChattable i_Buddy, eTypingState i_TypingState);

        public abstract void PopulateBuddiesAsync(AsyncCallback i_AsyncCallback);

        public abstract ICSAccount GetAccount(string i_AccountID);

        public abstract void AuthorizeBuddy(ICSAccount i_Account);

        public abstract void DenyBuddy(ICSAccount i_Account);
        #endregion
    }
}
