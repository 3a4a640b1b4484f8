using System.Collections.Concurrent;
using System.Linq;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL;
using Xunit;
using static IxneVia.Tests.BL.SessionQueues;

namespace IxneVia.Tests.BL.Chat
{
    /// <summary>Signing in to Steam through the session's Steam service and its network library.</summary>
    public class SteamSignInTests
    {
        [Fact]
        public void SignInThatTheNetworkDrops_GoesThroughLoggingIn_AndEndsSignedOut()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var steam = LoginSession.Instance.SteamService;
            var states = new ConcurrentQueue<eSteamServiceState>();
            steam.SteamModel.StateChanged += (s, e) => states.Enqueue(steam.SteamModel.State);

            steam.AuthorizeSteamAccount("player", "secret", null);

            // The drop ends the sign-in in Error, or Offline where the library's start-up reported in between.
            Assert.True(WaitFor(() => states.Contains(eSteamServiceState.Error) || states.Contains(eSteamServiceState.Offline)), "states: " + string.Join(",", states));
            Assert.Contains(eSteamServiceState.LoggingIn, states);
            Assert.Equal(eCSConnectionStatus.NotConnected, OnSync(steam.Actions, () => steam.SteamModel.ConnectionStatus));
            Assert.Null(OnSync(steam.Actions, () => steam.SteamModel.LoggedInUser));
        }
    }
}
