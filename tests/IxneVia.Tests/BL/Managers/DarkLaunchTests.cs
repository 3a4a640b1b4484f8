using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using IxneVia.Tests.Social;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>The chat load simulation, switched on and off by the web service's chat parameters.</summary>
    [Collection("IxneviaServer")]
    public class DarkLaunchTests
    {
        [Fact]
        public void InitializeAsksTheServiceForTheChatParameters()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var service = LoginSession.Instance.IxneviaService;
            string serverUrl = service.ServerUrl;
            using (var server = new LocalHttpServer(r => Tuple.Create(404, "")))
            {
                service.ServerUrl = server.BaseAddress;
                try
                {
                    new DarkLaunchManager(new SyncContextWrapper(new SynchronizationContext())).Initialize();
                    var clock = Stopwatch.StartNew();
                    while (!server.Requests.Any(r => r.PathAndQuery == "/xmpp/params") && clock.Elapsed < TimeSpan.FromSeconds(10))
                    {
                        Thread.Sleep(20);
                    }

                    Assert.Contains(server.Requests, r => r.PathAndQuery == "/xmpp/params");
                }
                finally
                {
                    service.ServerUrl = serverUrl;
                }
            }
        }
    }
}
