using System;
using System.Collections.Concurrent;
using System.Threading;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.BL.MusicPlayerControllerAdapters;
using Xunit;

namespace IxneVia.Tests.BL.Social
{
    public class MusicPlayerControllerTests
    {
        /// <summary>One thread that runs what is posted to it, as the UI thread does.</summary>
        private sealed class SingleThreadContext : ISynchronizationContext
        {
            private readonly BlockingCollection<Action> m_Queue = new BlockingCollection<Action>();

            public SingleThreadContext()
            {
                new Thread(() => { foreach (Action action in m_Queue.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
            }

            public void Post(SendOrPostCallback d, object state)
            {
                m_Queue.Add(() => d(state));
            }

            public void Run(Action i_Action)
            {
                var done = new ManualResetEventSlim();
                m_Queue.Add(() => { i_Action(); done.Set(); });
                done.Wait();
            }
        }

        [Fact]
        public void AMissingVlcInstallationIsReportedAndConnectingStopsThere()
        {
            var context = new SingleThreadContext();
            var reported = new ManualResetEventSlim();
            VLCRemoteControlService vlc = null;
            context.Run(() =>
            {
                vlc = new VLCRemoteControlService(context);
                vlc.PlayerConnectionStateChanged += (sender, e) =>
                {
                    if (vlc.PlayerConnectionState == ePlayerConnectionState.Disconnected_NotInstalled)
                    {
                        reported.Set();
                    }
                };
            });

            Assert.True(reported.Wait(TimeSpan.FromSeconds(15)));
            Assert.False(vlc.VLCInstalled);

            reported.Reset();
            context.Run(() => vlc.ConnectToService());
            Assert.True(reported.Wait(TimeSpan.FromSeconds(15)));
        }
    }
}
