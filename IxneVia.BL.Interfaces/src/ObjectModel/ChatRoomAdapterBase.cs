/*
 * Base chat room that keeps participants, an int-keyed message collection and an unseen-message
 * counter, and reports changes through PropertyChanged and its own events. Typing and status
 * notifications enter through HandleTypingStateChanged and HandleMessageStatusChanged and funnel
 * into addNewMessage. There a message is merged into the room's last entry when both come from one
 * sender within 60 seconds. A Received message raises the unseen counter unless the chat is
 * currently seen. Making IsVisible, IsActive and IsChatWindowFocused all true, or calling Close,
 * marks every message seen and zeroes the counter.
 */
using System;
using System.ComponentModel;
using System.Linq;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.EventArgs;

namespace IxneVia.BL.Interfaces.ObjectModel
{
    public abstract class ChatRoomAdapterBase : IChatRoom
    {
        protected const int k_MaxHistoryMessagesInRoom = 5;
    
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the delegate to a local first, so a handler unsubscribed on another thread
        /// between the null check and the call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion
        #region Payload
        private bool m_IsActive;

        public BOCDictionary<IChattable> Participants { get; private set; }

        public IChatService ChatService { get; private set; }

        public BOCDictionary<int, IChatMessage> Messages { get; private set; }

        /// <summary>
        /// With exactly one participant its status is returned as is. Otherwise the loop keeps the
        /// last non-Offline status it meets and stops early on Online: Offline, S1, S2 gives S2,
        /// any Online gives Online, and all Offline gives Offline.
        /// </summary>
        public eOnlineStatus OnlineStatus
        {
            get
            {
                if (Participants.Count == 1)
                {
                    return Participants[0].OnlineStatus;
                }
                else
                {
                    eOnlineStatus onlineStatus = eOnlineStatus.Offline;
                    foreach (ICSAccount account in Participants)
                    {
                        if (account.OnlineStatus != eOnlineStatus.Offline)
                        {
                            onlineStatus = account.OnlineStatus;
                            if (onlineStatus == eOnlineStatus.Online)
                            {
                                break;
                            }
                        }
                    }
                    return onlineStatus;
                }
            }
        }

        public bool IsActive
        {
            get { return m_IsActive; }
            set
            {
                // The equality guard means assigning the current value raises no event and does
                // not reset the unseen count.
                if (m_IsActive != value)
                {
                    m_IsActive = value;
                    // The reset runs after the field is stored, so IsCurrentlySeeingChat reads the
                    // new value; it acts only when all three view flags are now true.
                    this.resetNewUnseenMessagesIfSeeingChat();
                    this.OnPropertyChanged(new PropertyChangedEventArgs("IsActive"));
                }
            }
        }

        private bool m_IsVisible;

        public bool IsVisible
        {
            get { return m_IsVisible; }
            set
            {
                if (m_IsVisible != value)
                {
                    m_IsVisible = value;
                    this.resetNewUnseenMessagesIfSeeingChat();
                    this.OnPropertyChanged(new PropertyChangedEventArgs("IsVisible"));
                }
            }
        }

        private bool m_IsChatWindowFocused;

        public bool IsChatWindowFocused
        {
            get { return m_IsChatWindowFocused; }
            set
            {
                if (m_IsChatWindowFocused != value)
                {
                    m_IsChatWindowFocused = value;
                    this.resetNewUnseenMessagesIfSeeingChat();
                    this.OnPropertyChanged(new PropertyChangedEventArgs("IsChatWindowFocused"));
                }
            }
        }

        public bool IsCurrentlySeeingChat
        {
            get { return IsVisible && IsActive && IsChatWindowFocused; }
        }

        public event EventHandler<ChatMessageEventArgs> ChatRoomCreatedByOtherParty;

        protected virtual void OnChatRoomCreatedByOtherParty(ChatMessageEventArgs e)
        {
            EventHandler<ChatMessageEventArgs> handler = this.ChatRoomCreatedByOtherParty;
            if (handler != null)
                handler(this, e);
        }
        #region New Messages Handling
        /// <summary>
        /// Count of unseen received messages. It only rises one at a time, is zeroed by
        /// resetNewUnseenMessages and is clamped by ResetSingleUnseenMessage, so it never goes
        /// negative.
        /// </summary>
        private int m_NumberOfNewMessages;

        public bool HasNewMessages
        {
            get { return m_NumberOfNewMessages > 0; }
        }

        public int NumberOfNewMessages
        {
            get { return this.m_NumberOfNewMessages; }
        }

        /// <summary>
        /// HasNewMessages is announced only on the step from 0 to 1, because that is the only
        /// increment that flips it. NumberOfNewMessagesChanged then gets the new and old values,
        /// for example 3 and 2.
        /// </summary>
        private void handelNewUnseenMessageAdded()
        {
            m_NumberOfNewMessages++;

            if (m_NumberOfNewMessages == 1)
            {
                this.OnPropertyChanged(new PropertyChangedEventArgs("HasNewMessages"));
            }

            this.OnPropertyChanged(new PropertyChangedEventArgs("NumberOfNewMessages"));

            this.OnNumberOfNewMessagesChanged(m_NumberOfNewMessages, m_NumberOfNewMessages - 1);
        }

        private void resetNewUnseenMessagesIfSeeingChat()
        {
            if (IsCurrentlySeeingChat)
            {
                this.resetNewUnseenMessages();
            }
        }

        /// <summary>
        /// Every message is marked Seen even when the counter is already zero, but the change
        /// events fire only if there was a count to clear, passing 0 and the old count.
        /// </summary>
        private void resetNewUnseenMessages()
        {
            foreach (IChatMessage msg in this.Messages)
            {
                msg.Seen = true;
            }

            if (this.HasNewMessages)
            {
                int oldValue = m_NumberOfNewMessages;
                m_NumberOfNewMessages = 0;

                this.OnPropertyChanged(new PropertyChangedEventArgs("HasNewMessages"));
                this.OnPropertyChanged(new PropertyChangedEventArgs("NumberOfNewMessages"));

                this.OnNumberOfNewMessagesChanged(m_NumberOfNewMessages, oldValue);
            }

        }

        /// <summary>
        /// Lowers the counter by one when it is positive, and does nothing at zero. HasNewMessages
        /// is raised only when this step reaches zero: going from 1 to 0 raises both property
        /// events, while going from 3 to 2 raises only NumberOfNewMessages.
        /// </summary>
        public void ResetSingleUnseenMessage()
        {
            if (this.HasNewMessages)
            {
                int oldValue = m_NumberOfNewMessages;
                m_NumberOfNewMessages -= 1;
                if (m_NumberOfNewMessages < 0)
                {
                    m_NumberOfNewMessages = 0;
                }

                if (oldValue > 0 && m_NumberOfNewMessages == 0)
                {
                    this.OnPropertyChanged(new PropertyChangedEventArgs("HasNewMessages"));
                }
                this.OnPropertyChanged(new PropertyChangedEventArgs("NumberOfNewMessages"));

                this.OnNumberOfNewMessagesChanged(m_NumberOfNewMessages, oldValue);
            }
        }

        public event EventHandler<ChatRoomEventArgs> NumberOfNewMessagesChanged;

        protected virtual void OnNumberOfNewMessagesChanged(int i_NewValue, int i_OldValue)
        {
            EventHandler<ChatRoomEventArgs> handler = this.NumberOfNewMessagesChanged;
            if (handler != null)
                handler(this, new ChatRoomEventArgs { NewValue = i_NewValue, OldValue = i_OldValue });
        }
        #endregion

        #region IChatRoom Members

        public virtual void SetTypingState(eTypingState i_TypingState)
        {

        }

        /// <summary>
        /// One participant gives the full display name. Several give the first space-separated word
        /// of each name joined by commas, so "Ann Lee" and "Bo Kim" give "Ann, Bo". The result is
        /// null when Participants is null.
        /// </summary>
        public string FriendlyName
        {
            get
            {
                string friendlyName = null;
                if (this.Participants != null)
                {
                    if (this.Participants.Count == 1)
                    {
                        friendlyName = this.Participants[0].DisplayName;
                    }
                    else
                    {
                        foreach (IChattable chattable in this.Participants)
                        {
                            string displayNameFirstName = chattable.DisplayName.Split(' ')[0];
                            friendlyName += displayNameFirstName + ", ";
                        }
                        friendlyName = friendlyName.Remove(friendlyName.Length - 2);
                    }
                }

                return friendlyName;
            }
        }
        #endregion
        #region C'tor

        /// <summary>
        /// i_Participants must be non-null, because it is enumerated at once to subscribe each
        /// ICSAccount member; participants of other types get no subscription, and their changes
        /// are not forwarded.
        /// </summary>
        public ChatRoomAdapterBase(IChatService i_Service, BOCDictionary<IChattable> i_Participants)
        {
            this.ChatService = i_Service;
            this.Participants = i_Participants;

            hookToParticipantsOnlineStatus();

            this.Messages = new BOCDictionary<int, IChatMessage>();
        }

        private void hookToParticipantsOnlineStatus()
        {
            foreach (ICSAccount chattable in this.Participants.OfType<ICSAccount>())
            {
                chattable.PropertyChanged += new PropertyChangedEventHandler(chattable_PropertyChanged);
            }
        }

        /// <summary>
        /// Forwards only two property names: OnlineStatus as the room's OnlineStatus, and NickName
        /// as FriendlyName so that listeners re-read the room's name.
        /// </summary>
        private void chattable_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "OnlineStatus")
            {
                this.OnPropertyChanged(new PropertyChangedEventArgs("OnlineStatus"));
            }
            else if (e.PropertyName == "NickName")
            {
                this.OnPropertyChanged(new PropertyChangedEventArgs("FriendlyName"));
            }
        }
        #endregion
        
        #endregion

        #region Pure Virtuals

        public abstract IChatMessage SendMessage(string i_Message);

        public abstract object Key { get; }

        #endregion
        #region Methods

        /// <summary>
        /// Looks at the last element in the enumeration order of Messages. Attaches only when that
        /// element exists, has the same SenderID, and is at most 60 seconds older: a last entry at
        /// 10:00:00 takes a new message at 10:00:45 but not one at 10:01:05. An earlier timestamp
        /// gives a negative difference and also attaches.
        /// </summary>
        private bool shouldAttachToLastMessage(string i_NewMessageAccountID, DateTime i_NewMessageTimeStamp)
        {
            IChatMessage lastMessage = Messages.Count() > 0 ? Messages.ElementAt(Messages.Count() - 1) : null;
            if (lastMessage == null ||
                !i_NewMessageAccountID.Equals(lastMessage.SenderID) ||
               (i_NewMessageTimeStamp.Subtract(lastMessage.Timestamp)).TotalSeconds > 60)
            {
                return false;
            }
            return true;
        }

        public void HandleTypingStateChanged(eTypingState i_TypingState, IChattable i_Buddy)
        {
            // lastMessage is this buddy's latest message, which may differ from the room's last
            // entry that shouldAttachToLastMessage inspects.
            IChatMessage lastMessage = Messages.Count() > 0 ? Messages.LastOrDefault(msg => msg.SenderID.Equals(i_Buddy.AccountID)) : null;
            bool shouldAttachToLastMessage = this.shouldAttachToLastMessage(i_Buddy.AccountID, DateTime.Now);

            if (i_TypingState == eTypingState.Typing)
            {
                //we cannot add to last message since it is not a typing state message
                if (!shouldAttachToLastMessage)
                {
                    // The empty text marks this entry as a typing placeholder, which a later Typed
                    // notification or incoming message from the same sender can remove while its
                    // text is still empty.
                    IChatMessage newMessage = this.ChatService.CreateChatMessage(string.Empty, this, i_Buddy, eTypingState.Typing);
                    newMessage.Status = eChatMessageStatus.Read;
                    // Added directly rather than through HandleMessageStatusChanged, so it neither
                    // raises the unseen count nor fires MessageReceived.
                    this.addNewMessage(newMessage);
                }
                else
                {
                    // Attaching implies that the room's last entry is from this buddy, so
                    // lastMessage is that same entry and is non-null here.
                    lastMessage.TypingState = eTypingState.Typing;
                }
            }
            //last message is typing state message. changed it to typing stopped.
            else if (i_TypingState == eTypingState.Typed && lastMessage != null)
            {
                // A placeholder that never got text is dropped; a real message only has its state
                // switched to Typed.
                lastMessage.TypingState = eTypingState.Typed;
                if (string.IsNullOrEmpty(lastMessage.Text))
                {
                    this.Messages.Remove(lastMessage);
                }
            }
        }

        /// <summary>
        /// A known key only copies the new status onto the stored entry. An unknown key with a
        /// non-Read status is a new incoming message: the sender's latest entry is settled first,
        /// and then the message is added or merged. Read updates for unknown keys are ignored. Key
        /// must box an int, or the cast throws.
        /// </summary>
        public void HandleMessageStatusChanged(IChatMessage i_Message)
        {
            IChatMessage typingStateMessage;

            if (this.Messages.TryGetValue((int)i_Message.Key, out typingStateMessage))
            {
                typingStateMessage.Status = i_Message.Status;
            }
            else if (i_Message.Status != eChatMessageStatus.Read)
            {
                IChatMessage lastMessage = Messages.Count() > 0 ? Messages.LastOrDefault(msg => msg.SenderID.Equals(i_Message.SenderID)) : null;
                if (lastMessage != null)
                {
                    lastMessage.Status = eChatMessageStatus.Received;
                    lastMessage.TypingState = eTypingState.Typed;
                    // Removing an empty placeholder before adding lets the new message either
                    // stand alone or merge into an earlier entry from the same sender.
                    if (string.IsNullOrEmpty(lastMessage.Text))
                    {
                        this.Messages.Remove(lastMessage);
                    }
                }

                this.addNewMessage(i_Message);
            }


            // Checked after either branch, so a stored message whose status changes to Received is
            // also handled as an incoming receipt.
            if (i_Message.Status == eChatMessageStatus.Received)
            {
                handleIncomingMsgReceived(i_Message);
            }
        }

        /// <summary>
        /// When attaching, the incoming message object is not stored. Its text is appended to the
        /// last entry after a newline, or replaces that entry's empty placeholder text, and
        /// ExtraMessagesCount goes up by one.
        /// </summary>
        protected void addNewMessage(IChatMessage i_Message)
        {
            IChatMessage lastMessage = Messages.Count() > 0 ? Messages.ElementAt(Messages.Count() - 1) : null;
       
            if (!shouldAttachToLastMessage(i_Message.SenderID, i_Message.Timestamp))
            {
                this.Messages.Add(i_Message);
            }
            else //last message is typing stopped, current message is msg, should add to last one.
            {
                if (!string.IsNullOrEmpty(lastMessage.Text))
                {
                    lastMessage.Text += "\n" + i_Message.Text;
                }
                else
                {
                    lastMessage.Text = i_Message.Text;
                }

                lastMessage.ExtraMessagesCount++;
            }
        }

        private void handleIncomingMsgReceived(IChatMessage i_Message)
        {
            // Counted after the message was added or merged, so it is true when this message is
            // the room's only entry, as with the first message into a fresh room.
            bool isFirstMesage = Messages.Count == 1;
            if (!IsCurrentlySeeingChat)
            {
                this.handelNewUnseenMessageAdded();
            }

            if (isFirstMesage)
            {
                this.OnChatRoomCreatedByOtherParty(
                       new ChatMessageEventArgs { ChatMessage = i_Message });
            }

            this.onMessageReceived(i_Message);
        }
        #endregion
        #region Protected members

        /// <summary>
        /// Returns the first participant's ChatService, and throws if any participant's Service is
        /// a different reference from it.
        /// </summary>
        protected IChatService getChatServiceOfParticipants()
        {
            IChatService service = this.Participants[0].ChatService;
            foreach (IChattable chattable in this.Participants)
            {
                if (chattable.Service != service)
                {
                    throw new Exception("All participants must be registered to the same chat service");
                }
            }

            return service;
        }
        #endregion

        #region IChatRoom Members

        /// <summary>
        /// Equal counts, plus every own key found in i_Participants with the same ServiceName, make
        /// the sets match: {a, b} against {b, a} is true, and against {a, c} is false. Participant
        /// keys must be strings, or the casts throw.
        /// </summary>
        public bool IsComposedBy(BOCDictionary<IChattable> i_Participants)
        {
            bool isComposedBy = (i_Participants.Count == this.Participants.Count);

            if (isComposedBy)
            {
                foreach (IChattable chattable in this.Participants)
                {
                    if (!i_Participants.ContainsKey((string)chattable.Key))
                    {
                        isComposedBy = false;
                        break;
                    }
                    else if (!i_Participants[(string)chattable.Key].Service.ServiceName.Equals(chattable.Service.ServiceName))
                    {
                        isComposedBy = false;
                        break;
                    }
                }
            }

            return isComposedBy;
        }

        // Track whether Dispose has been called.
        protected bool m_Disposed = false;

        /// <summary>
        /// The base only records the call in m_Disposed; the finalizer calls it too, and repeat
        /// calls change nothing.
        /// </summary>
        public virtual void Dispose()
        {
            // Check to see if Dispose has already been called.
            if (!this.m_Disposed)
            {
                m_Disposed = true;
            }
        }

        ~ChatRoomAdapterBase()
        {
            Dispose();
        }

        #region IChatRoom Members


        BOCDictionary<int, IChatMessage> IChatRoom.Messages
        {
            get { return this.Messages; }
        }

        /// <summary>
        /// Join and the membership methods below it throw NotImplementedException unless a subclass
        /// overrides them.
        /// </summary>
        public virtual void Join()
        {
            throw new NotImplementedException();
        }

        public virtual void AddMembers(BOCDictionary<IChattable> i_ParticipantsToAdd)
        {
            throw new NotImplementedException();
        }

        public virtual void Kick(string Handle)
        {
            throw new NotImplementedException();
        }

        public virtual void KickBan(string Handle)
        {
            throw new NotImplementedException();
        }

        public virtual void Leave()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Clears unseen state whatever the three view flags are.
        /// </summary>
        public virtual void Close()
        {
            this.resetNewUnseenMessages();
        }
        public virtual void SetTopic(string i_Topic)
        {
            throw new NotImplementedException();
        }
        #endregion

        public event EventHandler<ChatMessageEventArgs> MessageReceived;
 
        private void onMessageReceived(IChatMessage i_Msg)
        {
            EventHandler<ChatMessageEventArgs> handler = this.MessageReceived;
            if (handler != null)
            {
                ChatMessageEventArgs e = new ChatMessageEventArgs{ChatMessage = i_Msg};
                handler(this, e);
            }
        }
        #endregion
    }
}
