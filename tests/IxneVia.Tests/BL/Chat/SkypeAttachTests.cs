using System.Threading;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL;
using Xunit;

namespace IxneVia.Tests.BL.Chat
{
    /// <summary>The session's Skype service attaches to the Skype client through Skype4COM.</summary>
    public class SkypeAttachTests
    {
        [Fact]
        public void WhereSkype4ComIsNotRegistered_AttachingEndsNotAvailable()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var skype = LoginSession.Instance.SkypeService;

            skype.AttachToSkypeClientAsync(true);

            Assert.True(SpinWait.SpinUntil(() => skype.ClientAttachmentStatus == eClientAttachmentStatus.NOT_AVAILABLE, 20000));
        }
    }
}
