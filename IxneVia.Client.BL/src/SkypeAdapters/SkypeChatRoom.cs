/*
 * Adapts one Skype chat, identified by its Skype chat name string, to the shared chat room base
 * class. Sending checks the service connection, rejects null text and hands the message to the
 * SkypeService to send asynchronously. The chat name also serves as the room's Key.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.ObjectModel;


namespace IxneVia.Client.BL.SkypeAdapters
{
    public class SkypeChatRoom : ChatRoomAdapterBase
    {
        private string m_SkypeRoom;
        
        public SkypeChatRoom(string i_SkypeRoom, SkypeService i_Service, BOCDictionary<IChattable> i_Participants)
            : base(i_Service, i_Participants)
        {
            m_SkypeRoom = i_SkypeRoom;
        }

        /// <summary>
        /// fires an async request for message history
        /// </summary>
        protected void FetchHistoryMessagesAsync()
        {
            // No implementation to this moment.
        }

        /// <summary>
        /// Returns null instead of a message object, because the sending is handed to
        /// SendMessageAsync. The connection check runs before the null check, so an offline service
        /// is reported first.
        /// </summary>
        public override IChatMessage SendMessage(string i_Message)
        {
            if (ChatService.Model.IsConnected == false)
            {
                throw new System.Exception("Can't send message when service is disconnected");
            }

            if (i_Message == null)
            {
                throw new System.ArgumentException("Cannot send a null message");
            }

            (ChatService as SkypeService).SendMessageAsync(i_Message, m_SkypeRoom);

            return null;
        }
        
        /// <summary>
        /// The Skype chat name given to the constructor, used as this room's key.
        /// </summary>
        public override object Key
        {
            get { return m_SkypeRoom; }
        }

        public override void SetTopic(string i_Topic)
        {
            
        }
    }
}
