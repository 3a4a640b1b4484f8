/*
 * Adapts one numbered chat message to IChatMessage for a room whose ChatService is a SkypeService.
 * It holds status, typing state, seen flag, text and timestamp, and raises PropertyChanged when
 * the bound properties change. The message number given to the constructor also serves as the Key
 * and the hash code. Setting Seen notifies the service, then resets one unseen message on the room
 * for this message and for each of its ExtraMessagesCount extra messages.
 */
using System;
using IxneVia.BL.Interfaces.ObjectModel;
using System.ComponentModel;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.BL.SkypeAdapters
{
    public class SkypeChatMessage : IChatMessage, INotifyPropertyChanged, IUniqueObject
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        #endregion

        #region Data Members

        /// <summary>
        /// These fields are public, so writing them directly skips the change checks and
        /// PropertyChanged notifications that the matching properties perform.
        /// </summary>
        public IxneVia.BL.Interfaces.Enums.eChatMessageStatus m_Status;
        public IxneVia.BL.Interfaces.ObjectModel.eTypingState m_TypingState;
        public bool m_Seen;
        public object m_Key;

        public string m_Text;
        public DateTime m_Timestamp;

        private int m_Message;
        private IChatRoom m_ChatRoom;
        private IChattable m_Sender;

        private eChatMessageDisplayFormat m_DisplayFormat;

        private int m_ExtraMessagesCount;

        #endregion

        #region Constructors

        public SkypeChatMessage(int i_Message, IChatRoom i_ChatRoom, IChattable i_Sender)
        {
            m_ExtraMessagesCount = 0;

            m_Message = i_Message;
            // Key holds the message number boxed as an object, so GetHashCode gives the same
            // result as the int's own hash.
            m_Key = m_Message;
            m_ChatRoom = i_ChatRoom;
            m_Sender = i_Sender;
            m_DisplayFormat = eChatMessageDisplayFormat.Message;
        }

        #endregion

        /// <summary>
        /// The room's service is cast with "as", so this is null when the room's ChatService is not
        /// a SkypeService.
        /// </summary>
        private SkypeService SkypeService
        {
            get { return m_ChatRoom.ChatService as SkypeService; }
        }

        #region Properties

        #region IChatMessage Members

        public eChatMessageStatus Status
        {
            get { return m_Status; }
            set 
            {
                if (m_Status != value)
                {
                    m_Status = value; 
                    OnPropertyChanged(new PropertyChangedEventArgs("Status"));
                    // FormattedStringToDisplay includes Status, so bound views are also told to
                    // refresh that string.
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

        public bool Seen
        {
            get { return m_Seen; }
            set
            {
                if (m_Seen != value)
                {
                    // The service is called before m_Seen is updated, so during the call the
                    // message still reports its previous Seen value.
                    SkypeService.SetMessageIsSeen(this);
                    m_Seen = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Seen"));
                    // Runs ExtraMessagesCount + 1 times, for example three resets when
                    // ExtraMessagesCount is 2. It runs when Seen changes in either direction.
                    for (int i = 0; i < m_ExtraMessagesCount + 1; i++)
                    {
                        this.ChatRoom.ResetSingleUnseenMessage();
                    }
                }
            }
        }

        public object Key
        {
            get { return m_Key; }
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }

        public string SenderID
        {
            get { return m_Sender.AccountID; }
        }

        public string FormattedStringToDisplay
        {
            // Placeholders are filled out of order, giving for example "[14:05 (<Status>)]
            // <FromDisplayName>: <Text>".
            get { return String.Format("[{0} ({3})]   {1}: {2}", Timestamp.ToString("HH:mm"), FromDisplayName, Text, Status); }
        }
        
        
        
        public override string ToString()
        {
            return FormattedStringToDisplay;
        }

        /// <summary>
        /// Unlike the Text setter, this skips the equality check and raises no PropertyChanged.
        /// </summary>
        public void SetText(string i_Text)
        {
            m_Text = i_Text;
        }

        public string Text
        {
            get { return m_Text; }
            set 
            {
                if (m_Text != value)
                {
                    m_Text = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Text"));
                }
            }
        }

        public IChatRoom ChatRoom
        {
            get { return m_ChatRoom; }
        }

        public string FromDisplayName
        {
            get { return m_Sender.DisplayName; }
        }

        public IChattable Sender
        {
            get { return m_Sender; }
        }

        public DateTime Timestamp
        {
            get { return m_Timestamp; }
        }

        /// <summary>
        /// This is the only way to change the timestamp, and it raises no notification, so bound
        /// FormattedTimeStamp values are not refreshed.
        /// </summary>
        public void SetTimestamp(DateTime i_TimeStamp)
        {
            m_Timestamp = i_TimeStamp;
        }

        public string FormattedTimeStamp
        {
            get { return Timestamp.ToString("HH:mm"); }
        }

        public eChatMessageDisplayFormat DisplayFormat
        {
            get 
            {
                return m_DisplayFormat;
            }
            set
            {
                // Starts as Message from the constructor. Changing it raises no PropertyChanged.
                m_DisplayFormat = value;
            }
        }

        /// <summary>
        /// Not validated. Any value below 0 makes the Seen loop run no times, so no unseen message
        /// is reset.
        /// </summary>
        public int ExtraMessagesCount
        {
            get { return m_ExtraMessagesCount; }
            set { m_ExtraMessagesCount = value; }
        }

        #endregion

        #endregion

    }
}
