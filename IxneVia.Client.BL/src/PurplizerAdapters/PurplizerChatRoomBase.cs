/*
 * A chat room on a Purplizer-backed service, keyed by its participants' account IDs joined
 * together in enumeration order. Typing state goes to every participant through the service, and a
 * 30-second timer sends NotTyping unless another Typing call restarts it. Sending checks sync and
 * connection, adds the message under a lock and sends it to each participant. It then settles a
 * typing entry that was left as the previous message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.PurplizerAdapters;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.PurplizerAdapters
{
    public class PurplizerChatRoomBase : ChatRoomAdapterBase
    {
        /// <summary>
        /// Compared with string.Length, so the limit counts UTF-16 characters, not bytes.
        /// </summary>
        private const int MAXIMUM_MESSEGE_LENGTH = 6400;
        /// <summary>
        /// Guards the check, add and send sequence in SendMessage against concurrent sends.
        /// </summary>
        object m_MessagesLock = new object();
        private ExtendedTimer m_KeyTypingTimer;
        private string m_RoomKey;

        public override object Key
        {
            get { return this.m_RoomKey; }
        }

        public PurplizerChatRoomBase(PurplizerServiceBase i_Service, BOCDictionary<IChattable> i_Participants) : base(i_Service, i_Participants)
        {
            foreach (IChattable chattable in this.Participants)
            {
                // Example: IDs "a1" then "b2" give the key "a1b2". Concatenating onto null treats
                // it as empty, and with no participants the key stays null.
                m_RoomKey += chattable.AccountID;
            }
            // Not started here; the first Typing state starts it.
            m_KeyTypingTimer = new ExtendedTimer()
            {
                IntervalMilli = 30000,
                AllowReentrant = false,
                OnTimer = keyTypingTimerTick
            };
        }

        private void keyTypingTimerTick(object i_Sender, EventArgs i_Args)
        {
            // Stopped first so NotTyping is sent only once for each typing burst.
            this.m_KeyTypingTimer.Stop();
            (this.ChatService as PurplizerServiceBase).Actions.RegisterSyncAction(() =>
                {
                    // The tick's work runs inside a registered sync action, the same path the
                    // service's avatar timer uses.
                    foreach (ICSAccount account in this.Participants)
                    {
                        (this.ChatService as PurplizerServiceBase).SetTypingState_OMT(this, eTypingState.NotTyping, account);
                    }
                });
        }

        public override void SetTypingState(eTypingState i_TypingState)
        {
            (base.ChatService as PurplizerServiceBase).CheckSync();
            foreach (ICSAccount account in this.Participants)
            {
                (this.ChatService as PurplizerServiceBase).SetTypingState_OMT(this, i_TypingState, account);
            }

            if (i_TypingState == eTypingState.Typing)
            {
                // Each Typing call restarts the countdown, so NotTyping goes out only after a
                // quiet period following the last keypress.
                m_KeyTypingTimer.RestartIn(-1);
            }
        }

        public override IChatMessage SendMessage(string i_Message)
        {
            (base.ChatService as PurplizerServiceBase).CheckSync();

            // Connection is checked before null, so a null message sent while disconnected throws
            // the general Exception.
            if (!this.ChatService.Model.IsConnected)
            {
                throw new Exception("Can't send message when service is disconnected");
            }

            if (i_Message == null)
            {
                throw new ArgumentException("Cannot send a null message");
            }
            IChatMessage newMessage = null;
            // Messages of 6400 characters or more are silently dropped. The method returns the
            // created message, or null when the message is dropped.
            if (i_Message.Length < MAXIMUM_MESSEGE_LENGTH)
            {
                newMessage = new PurplizerChatMessageBase(i_Message, this, base.ChatService.ChattableLoggedInUser);
                newMessage.Status = eChatMessageStatus.Pending;
                lock (m_MessagesLock)
                {
                    // If Messages already holds an equal message, nothing is added or sent, but
                    // the new message is still returned.
                    if (!this.Messages.Contains(newMessage))
                    {
                        this.addNewMessage(newMessage);
                        foreach (ICSAccount account in this.Participants)
                        {
                            (this.ChatService as PurplizerServiceBase).SendMessageToAccount_OMT(newMessage, account);
                        }
                        // The new message is now last, so Count-2 is the one before it; for
                        // example, with 3 messages that is index 1. The Count() > 1 guard keeps
                        // the index at 0 or more.
                        IChatMessage lastMessage = this.Messages.Count() > 1 ? this.Messages.ElementAt(this.Messages.Count - 2) : null;
                        if (lastMessage != null && lastMessage.TypingState == eTypingState.Typing)
                        {
                            lastMessage.TypingState = eTypingState.Stopped;
                            if (String.IsNullOrEmpty(lastMessage.Text))
                            {
                                // An empty typing entry is removed entirely; one with text stays,
                                // marked Stopped.
                                this.Messages.Remove(lastMessage);
                            }

                            // A new empty-text message from the same sender, marked Sent, is
                            // appended after the outgoing message.
                            IChatMessage stopTypingMsg = this.ChatService.CreateChatMessage(string.Empty, this, lastMessage.Sender, eTypingState.Typing);
                            stopTypingMsg.Status = eChatMessageStatus.Sent;
                            addNewMessage(stopTypingMsg);
                        }
                    }
                }
            }
            return newMessage;
        }
    }
}
