using System;
using System.Collections.Generic;
using IxneVia.Client.BL.SkypeAdapters;
using SKYPE4COMLib;
using Xunit;

namespace IxneVia.Tests.BL.Chat
{
    public class SkypeCommandTests
    {
        /// <summary>Records what the extensions hand to the Skype client; fails the first send when asked.</summary>
        private sealed class RecordingSkype : ISkype
        {
            public readonly List<string> Sent = new List<string>();
            public string[] PlacedTargets;
            public int FailuresLeft;

            public void SendCommand(Command pCommand)
            {
                Sent.Add(pCommand.Command + " => " + pCommand.Expected);
                if (FailuresLeft-- > 0) throw new TimeoutException("no reply");
            }

            public Call PlaceCall(string Target, string Target2 = "", string Target3 = "", string Target4 = "")
            {
                PlacedTargets = new[] { Target, Target2, Target3, Target4 };
                return null;
            }

            public int Timeout { get; set; } = 1000;
            public TAttachmentStatus AttachmentStatus => TAttachmentStatus.apiAttachSuccess;
            public TConnectionStatus ConnectionStatus => TConnectionStatus.conOnline;
            public string Version => "test";
            public bool SilentMode { get; set; }
            public bool Mute { get; set; }
            public User CurrentUser => null;
            public IProfile CurrentUserProfile => null;
            public IClient Client => null;
            public IConversion Convert => null;
            public UserIndex User => null;
            public UserCollection Friends => null;
            public CallCollection ActiveCalls => null;
            public ChatCollection Chats => null;
            public GroupCollection Groups => null;
            public void Attach(int Protocol = 5, bool Wait = true) { }
            public Call get_Call(int Id) { return null; }
            public SKYPE4COMLib.Chat CreateChatMultiple(UserCollection pMembers) { return null; }
        }

        [Fact]
        public void PlaceCall_FillsTheFourTargetSlotsAndDropsExtraHandles()
        {
            var skype = new RecordingSkype();

            skype.PlaceCall(new[] { "a", "b" });
            Assert.Equal(new[] { "a", "b", "", "" }, skype.PlacedTargets);

            skype.PlaceCall(new[] { "a", "b", "c", "d", "e" });
            Assert.Equal(new[] { "a", "b", "c", "d" }, skype.PlacedTargets);
        }

        [Fact]
        public void ChatTopic_IsSentAsAnAlterCommandAndRetriedOnceWhenSendingFails()
        {
            var skype = new RecordingSkype { FailuresLeft = 1 };

            skype.SetChatTopic("#room", "raid tonight");

            Assert.Equal(2, skype.Sent.Count);
            Assert.Equal("ALTER CHAT #room SETTOPIC <raid tonight> => CHAT #room TOPIC <raid tonight>", skype.Sent[0]);
            Assert.Equal(skype.Sent[0], skype.Sent[1]);
        }
    }
}
