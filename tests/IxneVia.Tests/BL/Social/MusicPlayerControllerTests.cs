using System;
using System.Threading;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.BL.MusicPlayerControllerAdapters;
using Xunit;

namespace IxneVia.Tests.BL.Social
{
    public class MusicPlayerControllerTests
    {
        [Fact]
        public void AMissingVlcInstallationIsReportedAndConnectingStopsThere()
        {
            var syncContext = new SyncContextWrapper(new SynchronizationContext());
            var reported = new ManualResetEventSlim();
            var vlc = new VLCRemoteControlService(syncContext);
            vlc.PlayerConnectionStateChanged += (sender, e) =>
            {
                if (vlc.PlayerConnectionState == ePlayerConnectionState.Disconnected_NotInstalled)
                {
                    reported.Set();
                }
            };

            Assert.True(reported.Wait(TimeSpan.FromSeconds(15)));
            Assert.False(vlc.VLCInstalled);

            reported.Reset();
            vlc.ConnectToService();
            Assert.True(reported.Wait(TimeSpan.FromSeconds(15)));
        }
    }
}
