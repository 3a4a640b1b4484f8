using IxneVia.Client.BL;
using IxneVia.Client.BL.OverlayAdapters;
using Xunit;
using static IxneVia.Tests.BL.SessionQueues;

namespace IxneVia.Tests.BL.Chat
{
    /// <summary>The Steam service follows the Steam client's process as the overlay engine reports it.</summary>
    public class SteamProcessTests
    {
        [Fact]
        public void SteamIsRunningWhileItsProcessIsThere()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var steam = LoginSession.Instance.SteamService;
            var process = new OWProcessInfo { Name = "steam.exe" };

            LoginSession.Instance.SyncContext.Post(_ => LoginSession.Instance.OverlayService.OnProcessStateChanged(process, eProcessStateValue.Entered), null);
            Drain();
            Assert.True(OnSync(steam.Actions, () => steam.IsSteamRunning));

            LoginSession.Instance.SyncContext.Post(_ => LoginSession.Instance.OverlayService.OnProcessStateChanged(process, eProcessStateValue.Quit), null);
            Drain();
            Assert.False(OnSync(steam.Actions, () => steam.IsSteamRunning));
        }
    }
}
