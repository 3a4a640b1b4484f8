using System.Net;
using System.Net.Sockets;

namespace IxneVia.Client.BL.Utils
{
    /// <summary>
    /// Listens for TCP connections on one address and port from its creation until StopListener.
    /// ListenersManager keeps the active ones and stops one on the same address and port before
    /// it creates another.
    /// </summary>
    public class OWTCPListener
    {
        private readonly TcpListener m_Listener;

        public string ListenerAddress { get; private set; }

        public int ListenerPort { get; private set; }

        public OWTCPListener(string i_IPAddress, int i_Port)
        {
            ListenerAddress = i_IPAddress;
            ListenerPort = i_Port;
            m_Listener = new TcpListener(IPAddress.Parse(i_IPAddress), i_Port);
            m_Listener.Start();
        }

        public void StopListener()
        {
            m_Listener.Stop();
        }
    }
}
