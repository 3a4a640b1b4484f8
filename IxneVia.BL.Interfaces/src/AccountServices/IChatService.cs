/*
 * Extends the account service contract with chat: the logged-in user as a chat participant, a
 * keyed set of chat rooms, factories for rooms and messages, and an event for incoming rooms.
 */
using System;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.ObjectModel;

namespace IxneVia.BL.Interfaces.AccountServices
{
    public interface IChatService : IAccountService
    {
        IChattable ChattableLoggedInUser { get; }
        IChatRoom CreateChatRoom(BOCDictionary<IChattable> i_TargetAccounts, bool i_AddToChatRooms);
        IChatMessage CreateChatMessage(string i_Message, IChatRoom i_ChatRoom, IChattable i_Buddy, eTypingState i_TypingState);
        BOCDictionary<IChatRoom> ChatRooms { get; }
        event EventHandler<IxneVia.BL.Interfaces.EventArgs.ChatMessageEventArgs> IncomingChatRoomCreated;
    }
}
