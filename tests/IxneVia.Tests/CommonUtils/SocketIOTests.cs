using System.Collections.Concurrent;
using System.Threading;
using IxneVia.Client.CommonUtils.Web.SocketIO;
using IxneVia.Client.CommonUtils.Web.SocketIO.Protocol;
using WebSocketSharp.Server;
using Xunit;

namespace IxneVia.Tests.CommonUtils
{
    [Collection("CommonUtils threads")]
    public class SocketIOTests
    {
        /// <summary>Test helper: a Socket.IO server side that opens, connects, sends one event and records pings.</summary>
        public class PubSubEndpoint : WebSocketBehavior
        {
            public static readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();

            protected override void OnOpen()
            {
                Send("0{\"sid\":\"abc\",\"pingInterval\":25000,\"pingTimeout\":5000}");
                Send("40");
                Send("42[\"update\",{\"a\":1}]");
            }

            protected override void OnMessage(WebSocketSharp.MessageEventArgs e)
            {
                Received.Enqueue(e.Data);
                if (e.Data == "2")
                {
                    Send("44\"denied\"");
                }
            }
        }

        [Fact]
        public void ThePubSubSocketConnectsDeliversEventsPingsAndClosesOnAServerError()
        {
            int port = LocalHttpServer.FreePort();
            var server = new WebSocketServer(port);
            server.AddWebSocketService<PubSubEndpoint>("/owsocket");
            server.Start();
            try
            {
                var connected = new ManualResetEvent(false);
                var closed = new ManualResetEvent(false);
                Message received = null;
                CloseEventArgs closing = null;
                using (var socket = new WebSocketIO("localhost", port, "token"))
                {
                    socket.OnConnected += (s, e) => connected.Set();
                    socket.OnMessage += (s, e) => { if (received == null) received = e.Message; };
                    socket.OnDisconnected += (s, e) => { closing = e; closed.Set(); };

                    Assert.True(socket.Connect());
                    Assert.True(connected.WaitOne(30000));
                    for (int i = 0; i < 1500 && received == null; i++) Thread.Sleep(20);
                    Assert.Equal(PacketType.EVENT, received.Type);
                    Assert.Equal("[\"update\",{\"a\":1}]", received.Data);

                    Assert.True(closed.WaitOne(30000));
                    Assert.Equal("server error", closing.Reason);
                    Assert.Equal("\"denied\"", closing.Error);
                    Assert.False(socket.Connected);
                    Assert.Equal("", socket.SID);
                }
                Assert.Contains("2", PubSubEndpoint.Received);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
