using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using IxneVia.BL.Communication;

namespace Ixnevia.Benchmarking
{
    /// <summary>
    /// The dock's side of the pipe to the benchmarking helper process (IxneviaBenchmarking.exe).
    /// Calls to the helper and its readings travel as PipeMessageArgs (method name and arguments).
    /// </summary>
    public class BenchmarkingPipeClient : IDisposable
    {
        public const string PipeName = "IxneviaBenchmarking";

        private readonly object _sync = new object();
        private readonly ManualResetEvent _connected = new ManualResetEvent(false);
        private NamedPipeConnection _connection;
        private Thread _thread;

        public BenchmarkingPipeClient()
        {
            BenchmarkingToDockApi = new BenchmarkingToDockApi();
            DockToBenchmarkApi = new DockToBenchmarkApi(this);
        }

        /// <summary>The helper's readings.</summary>
        public BenchmarkingToDockApi BenchmarkingToDockApi { get; }

        /// <summary>The requests to the helper.</summary>
        public DockToBenchmarkApi DockToBenchmarkApi { get; }

        public event Action<NamedPipeConnection> Disconnected;
        public event Action<Exception> Error;

        /// <summary>True once Stop was called, until the next Start.</summary>
        public bool WasClosedExplicitly { get; private set; } = true;

        /// <summary>Starts connecting to the helper in the background (once at a time).</summary>
        public void Start()
        {
            lock (_sync)
            {
                WasClosedExplicitly = false;
                if (_thread != null)
                    return;
                _thread = new Thread(Run) { IsBackground = true, Name = "benchmarking pipe client" };
                _thread.Start();
            }
        }

        public bool WaitForConnection(int i_TimeoutMs)
        {
            return _connected.WaitOne(i_TimeoutMs);
        }

        public void Stop()
        {
            NamedPipeConnection connection;
            lock (_sync)
            {
                WasClosedExplicitly = true;
                connection = _connection;
                _connection = null;
            }
            connection?.Dispose();
        }

        internal void Send(string i_Method, params object[] i_Args)
        {
            NamedPipeConnection connection;
            lock (_sync)
            {
                connection = _connection;
            }
            if (connection == null)
                throw new InvalidOperationException("The benchmarking process is not connected.");
            connection.Send(new PipeMessageArgs { MethodName = i_Method, Args = i_Args });
        }

        private void Run()
        {
            NamedPipeConnection connection = null;
            try
            {
                var stream = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                connection = new NamedPipeConnection(0, stream);
                stream.Connect(30000);
                lock (_sync)
                {
                    if (WasClosedExplicitly)
                        return;
                    _connection = connection;
                }
                _connected.Set();
                while (connection.IsConnected)
                    BenchmarkingToDockApi.Dispatch(connection.Receive() as PipeMessageArgs);
                Disconnected?.Invoke(connection);
            }
            catch (Exception ex) when (WasClosedExplicitly && (ex is IOException || ex is ObjectDisposedException))
            {
            }
            catch (Exception ex)
            {
                Error?.Invoke(ex);
            }
            finally
            {
                _connected.Reset();
                lock (_sync)
                {
                    if (_connection == connection)
                        _connection = null;
                    _thread = null;
                }
                connection?.Dispose();
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }

    /// <summary>The helper's messages to the dock, as events.</summary>
    public class BenchmarkingToDockApi
    {
        public event Action<string> SystemHardwareInfoReady;
        public event Action<string> ProcessUsageInfoReady;
        public event Action PingReceived;

        internal void Dispatch(PipeMessageArgs i_Message)
        {
            var args = i_Message?.Args as object[];
            string stats = args != null && args.Length > 0 ? args[0] as string : null;
            switch (i_Message?.MethodName)
            {
                case "SystemHardwareInfoReady": SystemHardwareInfoReady?.Invoke(stats); break;
                case "ProcessUsageInfoReady": ProcessUsageInfoReady?.Invoke(stats); break;
                case "Ping": PingReceived?.Invoke(); break;
            }
        }
    }

    /// <summary>The dock's requests to the helper; intervals are in milliseconds.</summary>
    public class DockToBenchmarkApi
    {
        private readonly BenchmarkingPipeClient _client;

        internal DockToBenchmarkApi(BenchmarkingPipeClient i_Client)
        {
            _client = i_Client;
        }

        public void StartQueryingHardware(int i_Interval) => _client.Send(nameof(StartQueryingHardware), i_Interval);
        public void StopQueryingHardware() => _client.Send(nameof(StopQueryingHardware));
        public void StartQueryingProcesses(int i_Interval) => _client.Send(nameof(StartQueryingProcesses), i_Interval);
        public void StopQueryingProcesses() => _client.Send(nameof(StopQueryingProcesses));
        public void Die() => _client.Send(nameof(Die));
    }

    /// <summary>
    /// Stand-in for the GPU reader (a device driver's counters): it reads no device, so no GPU
    /// reading is raised.
    /// </summary>
    public static class BenchmarkingManager
    {
        public static Action<string> GpuInfoReady;

        public static void Init(bool i_WithGpu)
        {
        }

        public static void StartQueryingHardware(int i_Interval)
        {
        }

        public static void StopQueryingHardware()
        {
        }
    }
}
