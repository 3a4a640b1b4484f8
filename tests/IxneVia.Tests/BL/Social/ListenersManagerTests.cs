using System.Net;
using System.Net.Sockets;
using IxneVia.Client.BL.Managers;
using Xunit;

namespace IxneVia.Tests.BL.Social
{
    public class ListenersManagerTests
    {
        [Fact]
        public void ANewListenerOnAnActiveAddressAndPortStopsTheOldOneAndStoppingItFreesThePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var manager = new ListenersManager();
            var first = manager.CreateOWTCPListener("127.0.0.1", port);
            var second = manager.CreateOWTCPListener("127.0.0.1", port);

            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, port);
                Assert.True(client.Connected);
            }

            manager.StopListener(second);
            Assert.Single(manager.ActiveListeners);
            Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, port));
        }
    }
}
