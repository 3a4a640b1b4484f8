using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL;
using Xunit;
using static IxneVia.Tests.BL.SessionQueues;

namespace IxneVia.Tests.BL.Chat
{
    /// <summary>
    /// The session's chat networks sign on through the IM helper process, which the service
    /// starts and drives over its standard streams (its stand-in refuses an empty password). A
    /// signed-on account carries a WPF avatar, so only the refusal runs without WPF.
    /// </summary>
    public class MultiNetworkChatTests
    {
        [Fact]
        public void SignOnThatTheHelperRefuses_EndsInAuthenticationFailed_WithNoUser()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var raptr = LoginSession.Instance.RaptrChatService;

            OnSync(raptr.Actions, () => raptr.AuthorizeClientLogin("alice", ""));

            Assert.True(WaitFor(() => OnSync(raptr.Actions, () => raptr.PurplizerServiceModel.State) == ePurplizerServiceState.AuthenticationFailed));
            Assert.NotEqual(eCSConnectionStatus.Connected, OnSync(raptr.Actions, () => raptr.Model.ConnectionStatus));
            Assert.Null(OnSync(raptr.Actions, () => raptr.Model.LoggedInUser));
        }
    }
}
