using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace IxneVia.Tests.CommonUtils
{
    /// <summary>
    /// Test helper: an HTTP server on this machine that answers each path with a set status and
    /// body, and records the Authorization header it was sent.
    /// </summary>
    internal sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener m_Listener = new HttpListener();
        public ConcurrentDictionary<string, Tuple<int, string>> Answers { get; } = new ConcurrentDictionary<string, Tuple<int, string>>();
        public string LastAuthorization { get; private set; }
        public string BaseUrl { get; }

        public LocalHttpServer()
        {
            int port = FreePort();
            BaseUrl = "http://localhost:" + port + "/";
            m_Listener.Prefixes.Add(BaseUrl);
            m_Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        private void Serve()
        {
            try
            {
                while (m_Listener.IsListening)
                {
                    HttpListenerContext context = m_Listener.GetContext();
                    LastAuthorization = context.Request.Headers["Authorization"];
                    Tuple<int, string> answer;
                    if (!Answers.TryGetValue(context.Request.Url.AbsolutePath, out answer))
                    {
                        answer = Tuple.Create(404, "");
                    }
                    byte[] body = Encoding.UTF8.GetBytes(answer.Item2);
                    context.Response.StatusCode = answer.Item1;
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            m_Listener.Close();
        }
    }
}
