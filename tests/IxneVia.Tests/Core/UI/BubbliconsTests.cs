using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.Managers;
using Xunit;

namespace IxneVia.Tests.Core.UI
{
    public class BubbliconsTests
    {
        [Fact]
        public void UnreadCountsAddUpPerGroupAndNeverGoBelowZero()
        {
            var bubblicons = new BubbliconsManager();
            bubblicons.RegisterService(eBubbliconServiceID.ChatMessages_Skype.ToString(), eBubbliconGroups.ChatMessages);
            bubblicons.RegisterService(eBubbliconServiceID.ChatMessages_Steam.ToString(), eBubbliconGroups.ChatMessages);
            bubblicons.RegisterService(eBubbliconServiceID.FriendshipRequests_Ixnevia.ToString(), eBubbliconGroups.FriendshipRequests);

            bubblicons.AddValue("ChatMessages_Skype", 3);
            bubblicons.AddValue("ChatMessages_Skype", 2);
            bubblicons.SetValue("ChatMessages_Steam", 4);
            bubblicons.SetValue("FriendshipRequests_Ixnevia", 1);

            Assert.Equal(5, bubblicons.GetValue("ChatMessages_Skype"));
            Assert.Equal(9, bubblicons.GetGroupValue(eBubbliconGroups.ChatMessages));
            Assert.Equal(10, bubblicons.GetGroupValue(eBubbliconGroups.ChatMessages | eBubbliconGroups.FriendshipRequests));

            // Reading messages lowers the count by the delta, and never below zero.
            bubblicons.AddValue("ChatMessages_Skype", -7);
            Assert.Equal(0, bubblicons.GetValue("ChatMessages_Skype"));
        }

        [Fact]
        public void AnUnregisteredOrUnknownServiceIsIgnored()
        {
            var bubblicons = new BubbliconsManager();
            string changed = null;
            bubblicons.ValueChanged += name => changed = name;

            bubblicons.SetValue("ChatMessages_XFire", 3);
            bubblicons.AddValue(null, 2);

            Assert.False(bubblicons.IsServiceRegistered("ChatMessages_XFire"));
            Assert.Equal(0, bubblicons.GetValue("ChatMessages_XFire"));
            Assert.Null(changed);
        }
    }
}
