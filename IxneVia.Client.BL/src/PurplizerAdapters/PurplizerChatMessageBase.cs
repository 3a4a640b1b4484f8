/*
 * Holds one chat message and tells bound listeners, through INotifyPropertyChanged, when its text,
 * status, typing state or seen flag really changes. The sender, room, timestamp and a key string
 * are fixed at construction, and the key string drives both GetHashCode and Key. A change to the
 * seen flag also calls back into the chat room, once for the message itself and once more for each
 * unit of ExtraMessagesCount.
 */
using System;
using IxneVia.BL.Interfaces.ObjectModel;
using System.ComponentModel;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.BL.PurplizerAdapters
{
    public class PurplizerChatMessageBase : IChatMessage
    {
        private string m_Message;
        private bool m_MessageSeen;
        private IChatRoom m_ChatRoom;
        private IChattable m_Sender;
        private string m_GUID;
        private eChatMessageDisplayFormat m_DisplayFormat;
        private readonly DateTime m_Timestamp;
        private IxneVia.BL.Interfaces.Enums.eChatMessageStatus m_Status;
        private eTypingState m_TypingState;
        /// <summary>
        /// Seen adds one to this count to decide how many times it calls ResetSingleUnseenMessage
        /// on the room.
        /// </summary>
        private int m_ExtraMessagesCount;

        public PurplizerChatMessageBase(string i_Message, IChatRoom i_ChatRoom, IChattable i_Sender)
        {
            m_ExtraMessagesCount = 0;
            m_Message = i_Message;
            m_MessageSeen = false;
            m_ChatRoom = i_ChatRoom;
            m_Sender = i_Sender;
            // Key string made of the text, the sender's account id and the current ticks, for
            // example "hi_bob_123456". Identical texts from one sender still differ when they are
            // created at different ticks.
            m_GUID = i_Message + "_" + i_Sender.AccountID + "_" + DateTime.Now.Ticks;
            // This comes from a second DateTime.Now call, so it can be a little later than the
            // ticks inside the key string.
            m_Timestamp = DateTime.Now;
            m_DisplayFormat = eChatMessageDisplayFormat.DefaultFormat;
        }

        #region IUniqueObject Members
        public object Key
        {
            // Returns the boxed hash of the key string, so messages with equal key strings give
            // equal keys.
            get { return this.GetHashCode(); }
        }

        public override int GetHashCode()
        {
            return m_GUID.GetHashCode();
        }
        #endregion

        public string FormattedStringToDisplay
        {
            get
            {
                // Produces "[time (status)]   name: text", with the time in the current culture's
                // short pattern; placeholder {3} (Status) sits inside the bracket.
                return String.Format("[{0} ({3})]   {1}: {2}", Timestamp.ToShortTimeString(), FromDisplayName, Text, Status);
            }
        }

        public override string ToString()
        {
            return FormattedStringToDisplay;
        }

        #region IChatMessage Members

        public DateTime Timestamp
        {
            get { return m_Timestamp; }
        }

        public IChatRoom ChatRoom
        {
            get { return m_ChatRoom; }
        }

        public string FromDisplayName
        {
            get { return m_Sender.DisplayName; }
        }

        public string Text
        {
            get { return m_Message; }
            set
            {
                if (m_Message != value)
                {
                    m_Message = value;
                    // The event fires only on a real change, so assigning the same text raises
                    // nothing.
                    OnPropertyChanged(new PropertyChangedEventArgs("Text"));
                }
            }
        }

        public IChattable Sender
        {
            get { return m_Sender; }
        }

        public string SenderID
        {
            get { return m_Sender.Key.ToString(); }
        }

        public eChatMessageStatus Status
        {
            get { return m_Status; }
            set
            {
                if (m_Status != value)
                {
                    m_Status = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Status"));
                    // FormattedStringToDisplay embeds Status, so its bindings are told to refresh
                    // as well.
                    OnPropertyChanged(new PropertyChangedEventArgs("FormattedStringToDisplay"));
                }
            }
        }

        public eTypingState TypingState
        {
            get { return m_TypingState; }
            set
            {
                if (m_TypingState != value)
                {
                    m_TypingState = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("TypingState"));
                }
            }
        }

        public string FormattedTimeStamp
        {
            get
            {
                // Always 24-hour, for example 14:05, unlike the culture-based time in
                // FormattedStringToDisplay.
                return Timestamp.ToString("HH:mm");
            }
        }

        public eChatMessageDisplayFormat DisplayFormat
        {
            get { return m_DisplayFormat; }
            set { m_DisplayFormat = value; }
        }

        public bool Seen
        {
            get
            {
                return m_MessageSeen;
            }

            set
            {
                if(m_MessageSeen != value)
                {
                    m_MessageSeen = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Seen"));

                    // This runs on every change, whether to seen or back to unseen; with
                    // ExtraMessagesCount 2, the room gets three reset calls.
                    for (int i = 0; i < ExtraMessagesCount + 1; i++)
                    {
                        ChatRoom.ResetSingleUnseenMessage();
                    }
                }
            }
        }

        public int ExtraMessagesCount
        {
            get
            {
                return m_ExtraMessagesCount;
            }
            set
            {
                // The setter raises no event and does not touch the room, so the count only
                // matters if it is set before Seen changes.
                m_ExtraMessagesCount = value;
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual, so subclasses can hook into every change notification; it does nothing when no
        /// handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        #endregion
    }
}
