using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.BL;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.BL.SkypeAdapters;
using Xunit;

namespace IxneVia.Tests.BL.Chat
{
    /// <summary>The session's chat rooms manager merges the rooms of every chat service.</summary>
    public class ChatRoomsTests
    {
        [Fact]
        public void ARoomOfAServiceJoinsTheMergedRooms_AndIsClosedAndDroppedWhenItsServiceDisconnects()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var rooms = LoginSession.Instance.ChatRoomsManager;
            var skype = LoginSession.Instance.SkypeService;
            var model = (ASBaseModel)skype.Model;
            IChatService disconnected = null;
            rooms.ChatServiceDisconnected += (sender, e) => disconnected = (IChatService)sender;

            rooms.IsChatWindowOpen = true;
            var room = new SkypeChatRoom("#raid", skype, new BOCDictionary<IChattable>());
            skype.ChatRooms.Add(room);
            Assert.Contains(room, rooms.ChatRooms);
            Assert.True(room.IsVisible);

            model.ConnectionStatus = eCSConnectionStatus.Connected;
            model.ConnectionStatus = eCSConnectionStatus.Disconnected;

            Assert.DoesNotContain(room, rooms.ChatRooms);
            Assert.DoesNotContain(room, skype.ChatRooms);
            Assert.Same(skype, disconnected);
        }

        [Fact]
        public void OneRoomIsActiveAtATime_AndARoomOfADisconnectedServiceRefusesToSend()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var rooms = LoginSession.Instance.ChatRoomsManager;
            var skype = LoginSession.Instance.SkypeService;
            var first = new SkypeChatRoom("#first", skype, new BOCDictionary<IChattable>());
            var second = new SkypeChatRoom("#second", skype, new BOCDictionary<IChattable>());
            skype.ChatRooms.Add(first);
            skype.ChatRooms.Add(second);
            try
            {
                rooms.ActiveRoom = first;
                rooms.ActiveRoom = second;
                Assert.False(first.IsActive);
                Assert.Same(second, rooms.ActiveRoom);

                Assert.False(skype.Model.IsConnected);
                Assert.Throws<System.Exception>(() => rooms.SendMessageToActiveRoom("gg"));
            }
            finally
            {
                rooms.ChatRooms.Remove(first);
                rooms.ChatRooms.Remove(second);
            }
        }
    }
}
