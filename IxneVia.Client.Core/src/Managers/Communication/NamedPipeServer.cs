using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.BL.Communication
{
    /// <summary>
    /// A call sent over a pipe: the name of the method to run on the other side and its
    /// arguments.
    /// </summary>
    [Serializable]
    public class PipeMessageArgs
    {
        public string MethodName { get; set; }
        public object Args { get; set; }
    }

    /// <summary>
    /// One connected client of a NamedPipeServer. Messages are binary-serialized objects, each
    /// written whole.
    /// </summary>
    public class NamedPipeConnection : IDisposable
    {
        private readonly PipeStream _stream;
        private readonly object _writeLock = new object();

        internal NamedPipeConnection(int id, PipeStream stream)
        {
            Id = id;
            _stream = stream;
        }

        public int Id { get; }

        public bool IsConnected => _stream.IsConnected;

        public void Send(object message)
        {
            lock (_writeLock)
            {
                new BinaryFormatter().Serialize(_stream, message);
                _stream.Flush();
            }
        }

        internal object Receive()
        {
            return new BinaryFormatter().Deserialize(_stream);
        }

        public void Dispose()
        {
            _stream.Dispose();
        }
    }

    /// <summary>
    /// Listens on a named pipe from construction on; each client gets its own connection, its
    /// messages go to ClientOnReceiveMessage, and SendToAll writes to every open connection.
    /// </summary>
    public abstract class NamedPipeServer : IDisposable
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        private readonly string _pipeName;
        private readonly List<NamedPipeConnection> _connections = new List<NamedPipeConnection>();
        private int _nextId;
        private volatile bool _stopped;
        /// <summary>The pipe instance waiting for the next client; Dispose closes it.</summary>
        private NamedPipeServerStream _waiting;

        protected NamedPipeServer(string i_PipeName)
        {
            _pipeName = i_PipeName;
            new Thread(ListenLoop) { IsBackground = true, Name = "pipe server " + i_PipeName }.Start();
        }

        public event Action<NamedPipeConnection> ClientDisconnected;

        public bool HasOpenConnections()
        {
            lock (_connections)
            {
                return _connections.Any(x => x.IsConnected);
            }
        }

        public void SendToAll(object i_Message)
        {
            NamedPipeConnection[] connections;
            lock (_connections)
            {
                connections = _connections.ToArray();
            }

            foreach (var connection in connections)
            {
                try
                {
                    connection.Send(i_Message);
                }
                catch (Exception ex)
                {
                    s_Logger.LogWarning("pipe " + _pipeName + " send failed: " + ex.Message);
                    Drop(connection);
                }
            }
        }

        protected virtual void ClientOnReceiveMessage(NamedPipeConnection i_Connection, object i_Message)
        {
        }

        public void Dispose()
        {
            _stopped = true;
            _waiting?.Dispose();
            lock (_connections)
            {
                _connections.ForEach(x => x.Dispose());
                _connections.Clear();
            }
        }

        private void ListenLoop()
        {
            while (!_stopped)
            {
                NamedPipeServerStream stream = null;
                try
                {
                    stream = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                        PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    _waiting = stream;
                    if (_stopped)
                        break;
                    stream.WaitForConnection();
                }
                catch (Exception ex)
                {
                    stream?.Dispose();
                    if (!_stopped)
                        s_Logger.LogError("pipe " + _pipeName + " cannot listen: " + ex.Message);
                    return;
                }

                if (_stopped)
                    break;

                var connection = new NamedPipeConnection(Interlocked.Increment(ref _nextId), stream);
                lock (_connections)
                {
                    _connections.Add(connection);
                }
                new Thread(() => ReadLoop(connection)) { IsBackground = true, Name = "pipe client " + connection.Id }.Start();
            }

            _waiting?.Dispose();
        }

        private void ReadLoop(NamedPipeConnection i_Connection)
        {
            try
            {
                while (!_stopped && i_Connection.IsConnected)
                {
                    object message = i_Connection.Receive();
                    ClientOnReceiveMessage(i_Connection, message);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is System.Runtime.Serialization.SerializationException || ex is ObjectDisposedException)
            {
            }
            Drop(i_Connection);
        }

        private void Drop(NamedPipeConnection i_Connection)
        {
            bool removed;
            lock (_connections)
            {
                removed = _connections.Remove(i_Connection);
            }
            i_Connection.Dispose();
            if (removed)
                ClientDisconnected?.Invoke(i_Connection);
        }
    }
}
