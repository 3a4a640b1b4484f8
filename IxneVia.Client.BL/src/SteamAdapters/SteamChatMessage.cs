/*
 * Holds one Steam chat line with its text, sender, room, status, typing state and a timestamp
 * fixed when it is created. The change-checking setters raise PropertyChanged only on a real
 * change. A Status change also refreshes the formatted display string. Marking the message seen
 * updates the owning room's unseen count, scaled by ExtraMessagesCount. The sender's name and ID
 * are read from the sender object on every access, not stored.
 */
#region Using Directives

using System;
using System.ComponentModel;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.DataStructures;

#endregion

namespace IxneVia.Client.BL.SteamAdapters
{
    /// <summary>
    /// A single Steam chat line or typing placeholder. It raises PropertyChanged for UI binding.
    /// </summary>
    public class SteamChatMessage : IChatMessage
    {
		#region Notify Property Changed

		public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			// With no subscribers, nothing is raised.
			if (PropertyChanged != null)
				PropertyChanged(this, e);
		}

		#endregion // Notify Property Changed


        /// <summary>
        /// The key is the default hash code, so it identifies this instance and not the message
        /// content.
        /// </summary>
        public object Key { get { return this.GetHashCode(); } }

        private string m_Message;
        private bool m_MessageSeen;
        private IChatRoom m_ChatRoom;
        private IChattable m_Sender;
        private eChatMessageDisplayFormat m_DisplayFormat;

        private eChatMessageStatus m_Status;
        /// <summary>
        /// This field is public, so code can write it directly without raising TypingState changed,
        /// unlike the property setter.
        /// </summary>
        public eTypingState m_TypingState;

        /// <summary>
        /// Set once from the local clock in the constructor. It is never updated, so edits to Text
        /// keep the original time.
        /// </summary>
        private readonly DateTime m_Timestamp;
        /// <summary>
        /// With the default of 0, a change to Seen decrements the room's count once.
        /// </summary>
        private int m_ExtraMessagesCount = 0;

        /// <summary>
        /// Status and TypingState start at their enum defaults. No PropertyChanged is raised for
        /// them here.
        /// </summary>
        public SteamChatMessage(SteamAccount i_Sender, string i_Message, IChatRoom i_ChatRoom)
        {
            m_Sender = i_Sender;
            m_Message = i_Message;
            m_ChatRoom = i_ChatRoom;
            m_Timestamp = DateTime.Now;
        }

        public eChatMessageStatus Status
        {
            get
            {
                return m_Status;
            }

            set
            {
                if (m_Status != value)
                {
                    m_Status = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Status"));
                    // Force a display update
                    OnPropertyChanged(new PropertyChangedEventArgs("FormattedStringToDisplay"));
                }
            }
        }

        public eTypingState TypingState
        {
            get
            {
                return m_TypingState;
            }

            set
            {
                if (m_TypingState != value)
                {
                    m_TypingState = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("TypingState"));
                }
            }
        }

        public string SenderID
        {
            get
            {
                // This is the sender's Key as text, so a null sender throws here.
                return m_Sender.Key.ToString();
            }
        }
        
        public string FormattedStringToDisplay
        {
            get
            {
                // Placeholder {3} holds Status and appears before the sender. For example: "[10:05
                // (Sent)]   Bob: hi".
                return string.Format("[{0} ({3})]   {1}: {2}", Timestamp.ToShortTimeString(), FromDisplayName, Text, Status);
            }
        }

        public string Text
        {
            get
            {
                return m_Message;
            }
            set
            {
                if (m_Message != value)
                {
                    m_Message = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Text"));
                }
            }
        }

        public IChatRoom ChatRoom
        {
            get
            {
                return m_ChatRoom;
            }
        }

        public string FromDisplayName
        {
            get
            {
                // The name is read live, so a renamed sender shows up on the next read. No
                // PropertyChanged is raised here for that change.
                return m_Sender.DisplayName;
            }
        }

        public IChattable Sender
        {
            get
            {
                return m_Sender;
            }
        }

        public DateTime Timestamp
        {
            get
            {
                return m_Timestamp;
            }
        }

        public bool Seen
        {
            get
            {
                return m_MessageSeen;
            }
            set
            {
                if (m_MessageSeen != value)
                {
                    m_MessageSeen = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Seen"));

                    // This message stands for itself plus ExtraMessagesCount merged messages, so
                    // the room's unseen count is decremented that many plus one times. Setting
                    // Seen back to false also decrements.
                    for (int i = 0; i < m_ExtraMessagesCount + 1; i++)
                    {
                        // For example, with ExtraMessagesCount set to 2, the room is told three
                        // times. The count is read at this moment, so it must be set before Seen
                        // changes.
                        ChatRoom.ResetSingleUnseenMessage();
                    }
                }
            }
        }

        public string FormattedTimeStamp
        {
            get
            {
                // This uses a fixed 24-hour format, such as 14:05. FormattedStringToDisplay uses
                // the culture's short time instead.
                return Timestamp.ToString("HH:mm");
            }
        }

        public eChatMessageDisplayFormat DisplayFormat
        {
            get
            {
                return m_DisplayFormat;
            }
            set
            {
                // No PropertyChanged is raised, so a binding won't see a later change.
                m_DisplayFormat = value;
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
                // No PropertyChanged is raised. Changing this after Seen was set does not adjust
                // decrements already made.
                m_ExtraMessagesCount = value;
            }
        }

    }
}
