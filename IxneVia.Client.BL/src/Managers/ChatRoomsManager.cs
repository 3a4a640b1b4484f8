/*
 * Gathers the chat rooms of every chat service in the login session's account services into one
 * observable list, and keeps each room in step with the chat window's open and focus state. The
 * constructor joins each service's room collection and subscribes to its connection changes. The
 * list's CollectionChanged handler wires room events when a room is added, and unwires them and
 * takes the room out of its service when it is removed. Successful incoming messages and rooms
 * opened by the other side are raised again to this class's listeners. A disconnect closes that
 * service's rooms before ChatServiceDisconnected is raised, and the active room is whichever room
 * reports IsActive.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.PurplizerAdapters;
using IxneVia.Client.CommonUtils.Logging;
using System.ComponentModel;


namespace IxneVia.Client.BL.Managers
{
    public class ChatRoomsManager : INotifyPropertyChanged
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        public event EventHandler<ChatMessageEventArgs> ChatRoomCreatedByOtherParty;

        private void onChatRoomCreatedByOtherParty(ChatMessageEventArgs e)
        {
            if (ChatRoomCreatedByOtherParty != null)
            {
                ChatRoomCreatedByOtherParty(this, e);
            }
        }

        public event EventHandler<ChatMessageEventArgs> MessageReceived;

        private void onMessageReceived(ChatMessageEventArgs e)
        {
            if (MessageReceived != null)
            {
                MessageReceived(this, e);
            }
        }

        public event EventHandler ChatServiceDisconnected;

        private void onChatServiceDisconnected(IChatService sender)
        {
            if (ChatServiceDisconnected != null)
            {
                ChatServiceDisconnected(sender, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Cached window states: the setters push each change to every room in the list, and
        /// ChatRooms_CollectionChanged copies them onto rooms added later.
        /// </summary>
        private bool m_IsChatWindowOpen;
        private bool m_IsChatWindowFocused;

        public CompositeObservableCollection<IChatRoom> ChatRooms { get; private set; }

        public bool IsChatWindowOpen
        {
            get { return m_IsChatWindowOpen; }
            set
            {
                // Only a real change is pushed out, so setting the same value again leaves every
                // room's IsVisible as it is, even if a room changed it on its own.
                if (m_IsChatWindowOpen != value)
                {
                    m_IsChatWindowOpen = value;

                    foreach (IChatRoom room in ChatRooms)
                    {
                        room.IsVisible = value;
                    }
                }
            }
        }

        public bool IsChatWindowFocused
        {
            get { return m_IsChatWindowFocused; }
            set
            {
                if (m_IsChatWindowFocused != value)
                {
                    m_IsChatWindowFocused = value;

                    foreach (IChatRoom room in ChatRooms)
                    {
                        room.IsChatWindowFocused = value;
                    }
                }
            }
        }

        public ChatRoomsManager()
        {
            s_Logger.LogInfo("Initializing ChatRoomsManager");

            this.ChatRooms = new CompositeObservableCollection<IChatRoom>();
            // The handler is attached before the service collections are joined, so any Add
            // notification raised while joining already reaches it.
            this.ChatRooms.CollectionChanged += this.ChatRooms_CollectionChanged;

            // Services are read once, here, so a chat service added to the session afterwards is
            // not joined or watched.
            hookToChatServices();
        }

        private void ChatRooms_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Only the first item of an Add or Remove change is handled, and other actions
                    // such as Reset fall through the switch untouched.
                    IChatRoom chatRoom = e.NewItems[0] as IChatRoom;

                    // A new room takes on the current window state, so it matches the rooms that
                    // were present when the flags last changed.
                    chatRoom.IsVisible = this.IsChatWindowOpen;
                    chatRoom.IsChatWindowFocused = this.IsChatWindowFocused;
                    
                    chatRoom.ChatRoomCreatedByOtherParty +=this.ChatRoomsManager_GoneVisible;
                    chatRoom.MessageReceived += chatRoom_MessageReceived;
                    break;
                case NotifyCollectionChangedAction.Remove:
                    IChatRoom oldChatRoom = e.OldItems[0] as IChatRoom;
                    oldChatRoom.ChatRoomCreatedByOtherParty -= this.ChatRoomsManager_GoneVisible;
                    oldChatRoom.MessageReceived -= chatRoom_MessageReceived;
                    // Removing a room from the manager's list also removes it from its owning
                    // service's collection, which is how the disconnect loop clears the service
                    // side as well.
                    oldChatRoom.ChatService.ChatRooms.Remove(oldChatRoom);
                    break;
            }
        }

        private void chatRoom_MessageReceived(object sender, ChatMessageEventArgs e)
        {
            // Messages with any status other than Succeeded are dropped here, so listeners only
            // hear of successful ones; ChatRoomsManager_GoneVisible filters the same way.
            if (e.ChatMessage.Status == eChatMessageStatus.Succeeded)
            {
                onMessageReceived(e);
            }
        }

        private void ChatRoomsManager_GoneVisible(object sender, ChatMessageEventArgs e)
        {
            if (e.ChatMessage.Status == eChatMessageStatus.Succeeded)
            {
                onChatRoomCreatedByOtherParty(e);
            }
        }

        private void hookToChatServices()
        {
            IEnumerable<IChatService> chatServices = LoginSession.Instance.AccountServiceManager.Services.Values.OfType<IChatService>();

            foreach (IChatService chatService in chatServices)
            {
                this.ChatRooms.AddCollection(chatService.ChatRooms);
                chatService.Model.ConnectionStatusChanged += chatService_ConnectionStatusChanged;
            }
        }

        void chatService_ConnectionStatusChanged(object sender, EventArgs e)
        {
            // The sender must be a chat service's ICSModel, otherwise the cast throws; its
            // AccountService is cast back to the service that owns the rooms.
            ICSModel model = (ICSModel)sender;

            IChatService chatService = (IChatService)model.AccountService;

            if (chatService.Model.IsConnected == false)
            {
                // Walks backwards so that removing the room at index i leaves the indices still to
                // be visited unchanged.
                for (int i = this.ChatRooms.Count - 1; i >= 0; i--)
                {
                    IChatRoom chatRoom = this.ChatRooms[i];

                    if (chatRoom.ChatService.Equals(chatService) == true)
                    {
                        chatRoom.Close();
                        this.ChatRooms.Remove(chatRoom);
                    }
                }

                // The event is raised with the disconnected chat service as sender, not this
                // manager.
                onChatServiceDisconnected(chatService);
            }
        }

        /// <summary>
        /// Finds a room whose members match the participants, or, when none exists, creates one
        /// through the first participant's service if that service is connected, and then makes it
        /// the active room. If nothing is found and the service is offline, the active room stays
        /// as it was.
        /// </summary>
        public void ChatWith(BOCDictionary<IChattable> i_Participants)
        {
            i_Participants.GuardEmpty();

            IChatRoom chatRoom = (from room in this.ChatRooms
                                  where room.IsComposedBy(i_Participants)
                                  select room).FirstOrDefault();

            if (chatRoom == null)
            {
                // The first participant's service is used to create the room for all of the
                // participants.
                IChatService chatService = i_Participants[0].ChatService;

                if (chatService.Model != null && chatService.Model.IsConnected == true)
                {
                    chatRoom = chatService.CreateChatRoom(i_Participants, true);
                }
            }

            if (chatRoom != null)
            {
                this.ActiveRoom = chatRoom;
            }
        }

        public IChatRoom OpenChatWith(BOCDictionary<IChattable> i_Participants)
        {
            return OpenChatWith(i_Participants, true);
        }

        /// <summary>
        /// Unlike ChatWith, this creates a missing room without checking the service connection and
        /// does not make it active; i_AddToChatRooms is handed to the service's CreateChatRoom.
        /// </summary>
        public IChatRoom OpenChatWith(BOCDictionary<IChattable> i_Participants, bool i_AddToChatRooms)
        {
            i_Participants.GuardEmpty();

            IChatRoom chatRoom = (from room in this.ChatRooms
                                  where room.IsComposedBy(i_Participants)
                                  select room).FirstOrDefault();

            if (chatRoom == null)
            {
                IChatService chatService = i_Participants[0].ChatService;
                chatRoom = chatService.CreateChatRoom(i_Participants, i_AddToChatRooms);
            }

            return chatRoom;
        }

        public IChatRoom ActiveRoom
        {
            get
            {
                return this.ChatRooms.FirstOrDefault(room => room.IsActive);
            }
            set
            {
                // The getter returns the first room with IsActive set, or null. The previous room
                // is cleared before the new one is set, so setting the room that is already active
                // leaves it active (false, then true).
                IChatRoom previouRoom = this.ActiveRoom;

                IChatRoom newRoom = value;

                if (previouRoom != null)
                {
                    previouRoom.IsActive = false;
                }

                if (newRoom != null)
                {
                    newRoom.IsActive = true;
                }
            }
        }

        public void SendMessageToActiveRoom(string i_Text)
        {
            // Throws NullReferenceException when no room is active, since ActiveRoom then returns
            // null.
            this.ActiveRoom.SendMessage(i_Text);
        }

        public void SendTypingStateToActiveRoom(eTypingState i_TypingState)
        {
            // Rooms of any other type get no typing state; each ActiveRoom read is a fresh scan of
            // the list.
            if (this.ActiveRoom is PurplizerChatRoomBase)
            {
                (this.ActiveRoom as PurplizerChatRoomBase).SetTypingState(i_TypingState);
            }
        }
    }
}
