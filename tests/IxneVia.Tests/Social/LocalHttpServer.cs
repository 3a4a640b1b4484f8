using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace IxneVia.Tests.Social
{
    /// <summary>
    /// A small HTTP listener on 127.0.0.1 for the social web API tests: answers each request with
    /// the handler's (status, body) and records what it received.
    /// </summary>
    internal sealed class LocalHttpServer : IDisposable
    {
        public sealed class Received
        {
            public string Method;
            public string PathAndQuery;
            public string Authorization;
            public string Body;
        }

        private readonly HttpListener m_Listener = new HttpListener();
        private readonly Func<Received, Tuple<int, string>> m_Handler;

        public ConcurrentQueue<Received> Requests { get; } = new ConcurrentQueue<Received>();

        public string BaseAddress { get; }

        /// <summary>Where set and not null for a request, the answer carries it as its Location header.</summary>
        public Func<Received, string> Location { get; set; }

        /// <summary>Where set and not null for a request, the answer carries it as its Range header.</summary>
        public Func<Received, string> Range { get; set; }

        /// <summary>Where set and not null for a request, the answer carries it as its Retry-After header.</summary>
        public Func<Received, string> RetryAfter { get; set; }

        public LocalHttpServer(Func<Received, Tuple<int, string>> handler)
        {
            m_Handler = handler;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseAddress = "http://127.0.0.1:" + port;
            m_Listener.Prefixes.Add(BaseAddress + "/");
            m_Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_Listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                var received = new Received
                {
                    Method = context.Request.HttpMethod,
                    PathAndQuery = context.Request.Url.PathAndQuery,
                    Authorization = context.Request.Headers["Authorization"],
                    Body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd()
                };
                Requests.Enqueue(received);
                var answer = m_Handler(received);
                byte[] bytes = Encoding.UTF8.GetBytes(answer.Item2 ?? string.Empty);
                context.Response.StatusCode = answer.Item1;
                string location = Location?.Invoke(received);
                if (location != null)
                {
                    context.Response.AddHeader("Location", location);
                }
                string range = Range?.Invoke(received);
                if (range != null)
                {
                    context.Response.AddHeader("Range", range);
                }
                string retryAfter = RetryAfter?.Invoke(received);
                if (retryAfter != null)
                {
                    context.Response.AddHeader("Retry-After", retryAfter);
                }
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            m_Listener.Close();
        }
    }
}
