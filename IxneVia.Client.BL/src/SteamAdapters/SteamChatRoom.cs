/*
 * Chat session with a single Steam contact, keyed by that contact's account ID. Building it
 * records analytics counters and saves the static stats. SendMessage checks sync and the
 * connection, cuts the text to the length limit, and sends it to the contact. It then adds the
 * local copy as Sent and moves any typing indicator to the end of the message list.
 */
using System;
using System.Linq;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.CommonUtils.SharedFramework;
using SteamKit2;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;

namespace IxneVia.Client.BL.SteamAdapters
{
    public class SteamChatRoom : ChatRoomAdapterBase
    {
        private const int MAXIMUM_MESSEGE_LENGTH = 5000;

        private SteamService SteamService { get { return ChatService as SteamService; } }

        private string m_ParticipantSteamID;

        public SteamChatRoom(SteamService i_Service, BOCDictionary<IChattable> i_Participants) : base(i_Service, i_Participants)
        {
            // Only the first participant is used, and every later send goes to this ID.
            m_ParticipantSteamID = ((SteamAccount)Participants[0]).AccountID;

            LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.SteamUniqueChats, 1);
            LoginSession.Instance.IxneviaService.SendUniqueAnalyticsCounterAsync(eIxneviaAnalytics.SteamUniqueHashKey, eIxneviaAnalytics.SteamUniqueUserLocalIndex, eIxneviaAnalytics.SteamUniqueActionLocalIndex, SettingsBL.StaticStats.UniqueChatSessionSteam);
            SettingsBL.StaticStats.SaveAsync();
        }

        public override IChatMessage SendMessage(string i_Message)
        {
            SteamService.CheckSync();

            // Throws before anything is sent or added to the message list.
            if (!ChatService.Model.IsConnected)
            {
                throw new Exception("Can't send message when service is disconnected");
            }

            // For example, a 6000-character message keeps only its first 5000 characters. The
            // shortened text is both sent and shown.
            if (i_Message.Length > MAXIMUM_MESSEGE_LENGTH)
            {
                i_Message = i_Message.Substring(0, MAXIMUM_MESSEGE_LENGTH);
            }

            SteamService.sendMessage(new SteamID(m_ParticipantSteamID), i_Message);

            SteamChatMessage chatMessage = new SteamChatMessage(SteamService.Model.LoggedInUser as SteamAccount, i_Message, this);

            chatMessage.Status = eChatMessageStatus.Sent;
            base.addNewMessage(chatMessage);

            // After the add, the second to last entry is the message that was last before it. It
            // needs at least two entries, otherwise it is null.
            IChatMessage lastChatMessage = Messages.Count() > 1 ? Messages.ElementAt(Messages.Count - 2) : null;
            // A typing indicator that was last would now sit above the sent message. It is closed
            // as Typed, dropped if it holds no text, and a new empty Typing entry for the same
            // sender is appended so the indicator stays at the bottom.
            if (lastChatMessage != null && lastChatMessage.TypingState == eTypingState.Typing)
            {
                lastChatMessage.TypingState = eTypingState.Typed;
                if (string.IsNullOrEmpty(lastChatMessage.Text))
                {
                    Messages.Remove(lastChatMessage);
                }
                IChatMessage newTypingMsg = ChatService.CreateChatMessage(string.Empty, this, lastChatMessage.Sender, eTypingState.Typing);
                newTypingMsg.Status = eChatMessageStatus.Typing;
                base.addNewMessage(newTypingMsg);
            }

            return chatMessage;
        }

        public override object Key
        {
            get { return m_ParticipantSteamID.ToString(); }
        }
    }
}
