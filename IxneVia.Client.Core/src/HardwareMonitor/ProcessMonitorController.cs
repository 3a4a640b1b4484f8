/*
 * Starts an external hardware monitor, collects the per-process data it publishes, and stops it.
 * DoStart picks a monitor process id, preferring a benchmark process launched through a Windows
 * service and falling back to a helper process. It then sets that monitor's Start event.
 * CollectProcessInfoData waits on the DataReady event, maps the shared-memory section,
 * deserializes ProcessesData, and signals Received once the section was opened. Stop sets the Stop
 * event. The benchmark process, its stop event and the service controller are static and shared,
 * while _processId and _isAdmin belong to each instance and are set by DoStart before any read.
 */
using IxneVia.Client.BL.Managers;
using IxneVia.Client.Core.HardwareMonitor.Structures;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;

namespace IxneVia.Client.Core.HardwareMonitor
{
    /// <summary>
    /// Drives a per-process hardware monitor over named kernel events and a shared-memory section,
    /// all suffixed with the monitor's process id. The privileged benchmark process is tried first,
    /// and the helper process is the fallback.
    /// </summary>
    internal class ProcessMonitorController
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();

        /// <summary>
        /// Number of attempts RaiseCommand makes to open and set an event before it returns false.
        /// </summary>
        const int kRetries = 3;
        /// <summary>
        /// Longest time, in milliseconds, that WaitForData blocks on the DataReady event, so a
        /// silent monitor makes a collection return null after 10 s.
        /// </summary>
        const int kWaitForDataTimoutMS = 10000;
        /// <summary>
        /// These are format strings. {0} is always the id of the monitoring process, not of the
        /// game.
        /// </summary>
        private const string kStartProcessHWMonitorCommand = @"Global\Ixnevia.HW.Start.{0}";
        private const string kStopProcessHWMonitorCommand = @"Global\Ixnevia.HW.Stop.{0}";
        private const string kDataReadyHWMonitorCommand = @"Global\Ixnevia.HW.DataReady.{0}";
        private const string kDataReceivedHWMonitorCommand = @"Global\Ixnevia.HW.Received.{0}";
        /// <summary>
        /// Unlike the event names, this has no Global\ prefix, and OpenMapFile adds one only when
        /// it looks in the admin namespace.
        /// </summary>
        private const string kProcessDataSHMName = @"Ixnevia.Monitor.HW.{0}";

        /// <summary>
        /// These are static, so every controller shares one benchmark process and one stop event.
        /// </summary>
        static private ServiceController _ixneviaServiceController;
        /// <summary>
        /// Set once the benchmark process is found by name and cleared by StopCollectorProcess.
        /// Every instance reads it through GetBenchmarkProccessId.
        /// </summary>
        static private Process _benchmarkProcess;
        /// <summary>
        /// The named stop event created for the current benchmark process. StopCollectorProcess
        /// sets and disposes it.
        /// </summary>
        private static EventWaitHandle _stopBenchmarkProcessEvent;

        /// <summary>
        /// True when the monitor is the benchmark process. ReadProcessData then tries the Global\
        /// section name first, and the plain name otherwise.
        /// </summary>
        private bool _isAdmin = false;

        /// <summary>
        /// Id of the monitoring process whose events and section are used, not the game's. It stays
        /// 0 until DoStart runs, and Stop refuses to signal while it is 0.
        /// </summary>
        private int _processId;
        bool _running = false;

        public void StartAsync()
        {
            // A failed start leaves _running false, so a later Stop() only logs a warning and does
            // nothing.
            ThreadPool.QueueUserWorkItem(s => _running = DoStart());            
        }

        /// <summary>
        /// Runs the same start sequence synchronously and reports whether a Start event was set.
        /// </summary>
        public bool Start()
        {
             _running = DoStart();
            return _running;
        }

        public bool Stop()
        {
            if (!_running)
            {
                _logger.LogWarning("Process monitor not started!");
                return false;
            }

            if (_processId == 0)
            {
                _logger.LogWarning("invalid process id");
                return false;
            }

            try
            {
                // A failed stop still counts as stopped, because the finally block resets
                // _running, so a second Stop only logs a warning.
                if (!RaiseCommand(kStopProcessHWMonitorCommand, _processId))
                {
                    _logger.LogWarning("Fail to stop process monitor");
                    return false;
                }
            }
            finally
            {
                _running = false;
            }
            return true;
        }

        /// <summary>
        /// If the benchmark's Start event can't be set, forceHelper tears the benchmark down and
        /// the helper's Start event is set instead. _processId and _isAdmin then describe whichever
        /// monitor was tried last, and later reads use them.
        /// </summary>
        public bool DoStart()
        {
            _processId = GetMonitorProcessId();
            if (RaiseCommand(kStartProcessHWMonitorCommand, _processId))
                return true;

            _logger.LogWarning("Fail to start using benchmark process, using default");
            _processId = GetMonitorProcessId(forceHelper: true);
            return RaiseCommand(kStartProcessHWMonitorCommand, _processId);
        }

        /// <summary>
        /// Needs an earlier start, since both the wait and the read use _processId. Returns null on
        /// a timeout, a missing event or a failed read.
        /// </summary>
        public ProcessesData CollectProcessInfoData()
        {
            if (!WaitForData())
                return null;

            return ReadProcessData();
        }

        #region Shared Memory
        /// <summary>
        /// Builds the event name from the format and id, for example Global\Ixnevia.HW.Start.1234,
        /// then opens the existing event and sets it. The monitor must already have created the
        /// event. An exception sleeps 500 ms and retries, and after three failed attempts the
        /// method returns false.
        /// </summary>
        private bool RaiseCommand(string commnad, int processId)
        {
            int i = 0;
            do
            {
                try
                {
                    using (var ewh = EventWaitHandle.OpenExisting(string.Format(commnad, processId)))
                    {
                        ewh?.Set();
                    }
                    return true;
                }
                catch (Exception e)
                {
                    if (i++ == kRetries)
                    {
                        _logger.LogErrorEx("Fail to execute process monitor command", e);
                        return false;
                    }

                    Thread.Sleep(500);
                    continue;
                }
            } while (i < kRetries);

            return false;
        }

        private bool WaitForData()
        {
            // The monitor sets this event when new data is in the shared-memory section.
            string commandName = string.Format(kDataReadyHWMonitorCommand, _processId);
            try
            {
                // OpenExisting throws when the monitor has not created the event, and the outer
                // catch turns that into false.
                using (EventWaitHandle responseWaitHandle = EventWaitHandle.OpenExisting(commandName))
                {
                    if (responseWaitHandle == null)
                    {
                        _logger.LogWarning("Fail waiting for processes data: {0}", _processId);
                        return false;
                    }

                    try
                    {
                        if (!responseWaitHandle.WaitOne(kWaitForDataTimoutMS))
                        {
                            _logger.LogWarning("waiting for processes data timeout...");
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.LogErrorEx("waiting for processes data error", e);
                        return false;
                    }
                }

            }
            catch (Exception e)
            {
                _logger.LogErrorEx("waiting for processes data exception", e);
                return false;
            }

            return true;
        }

        private ProcessesData ReadProcessData()
        {
            bool opened = false;
            try
            {
                // Tries the namespace that matches the chosen monitor first and then the other
                // one. A section living under the other name is still found.
                var file = OpenMapFile(_isAdmin, _processId);
                if (file == null)
                    file = OpenMapFile(!_isAdmin, _processId);

                using (var mmf = file)
                {
                    if (mmf == null)
                    {
                        _logger.LogError("open process data file error");
                        return null;
                    }

                    // Marks that a section was mapped, so the finally block acknowledges it even
                    // if deserialization throws.
                    opened = true;
                    using (var accessor = mmf.CreateViewAccessor())
                    {
                        if (accessor == null)
                        {
                            _logger.LogError("open process data stream error");
                            return null;
                        }

                        // Deserialize reads the record from the view. The accessor and the mapping
                        // are both disposed before the finally block sends the acknowledgement.
                        var res = ProcessesData.Deserialize(accessor);
                        return res;
                    }
                }

            }
            catch (Exception e)
            {
                _logger.LogErrorEx("read process data file error", e);                
            }
            finally
            {
                // Signals Received so the monitor knows the section was consumed. This is skipped
                // when nothing was mapped.
                if (opened)
                     RaiseCommand(kDataReceivedHWMonitorCommand, _processId);
            }

            return null;
        }

        private static MemoryMappedFile OpenMapFile(bool asAdmin, int pid)
        {
            // Example: for pid 1234 with asAdmin, the name is Global\Ixnevia.Monitor.HW.1234.
            string path = (asAdmin ? "Global\\" : "") + string.Format(kProcessDataSHMName, pid);
            try
            {
                // OpenExisting throws when no section has that name. The catch logs a warning and
                // returns null, so the caller can try the other name.
                return MemoryMappedFile.OpenExisting(path, MemoryMappedFileRights.FullControl, asAdmin ? HandleInheritability.Inheritable : HandleInheritability.None);
            }
            catch (Exception e)
            {
                _logger.LogWarningEx($"error open process data file (admin: {asAdmin})", e);
                return null;
            }
        }

        /// <summary>
        /// With forceHelper, the benchmark is stopped and the helper id is used. Otherwise a
        /// positive benchmark id wins. Sets _isAdmin as a side effect, and ReadProcessData relies
        /// on it.
        /// </summary>
        private int GetMonitorProcessId(bool forceHelper = false)
        {
            int processId = 0;
            if (forceHelper)
                StopCollectorProcess();
            else
                processId = GetBenchmarkProccessId();

            // Any positive id means the benchmark process is in use. Otherwise the helper's id is
            // returned and the non-admin names apply.
            if (processId > 0)
            {
                _isAdmin = true;
                // Reports the benchmark id to TaskManager before it is returned for use.
                TaskManager.Instance.OnBenchmarkProccessCreated(processId);
                return processId;
            }

            _isAdmin = false;
            return IxneviaHelpersProcesesManager.Instance.GetIxneviaHelperProcessId(true);
        }

        /// <summary>
        /// Returns the cached benchmark id, or starts the benchmark through the service and looks
        /// it up by name. It returns 0 on any failure or when no process appears, which sends the
        /// caller to the helper.
        /// </summary>
        private static int GetBenchmarkProccessId()
        {
            try
            {
                // The controller is created on first use and kept for later calls.
                if (_ixneviaServiceController == null)
                    _ixneviaServiceController = new System.ServiceProcess.ServiceController(@"IxneviaUpdater");

                // A cached process whose Id can no longer be read is torn down before a fresh one
                // is started.
                if (_benchmarkProcess != null)
                {
                    try
                    {
                        return _benchmarkProcess.Id;
                    }
                    catch 
                    {                        
                        StopCollectorProcess();
                    }
                }

                try
                {
                    // The updater service launches the benchmark process. Its name is then polled
                    // for about 1.5 s (3 × 500 ms), and the first match is taken.
                    _ixneviaServiceController.Start(new string[] { "/Benchmark", " --type=hw-perf", " --pid=" + Process.GetCurrentProcess().Id, " --logfolder=" + HelperCommonConfiguration.LogsFolder });

                    int waitAttempt = 3;
                    while (waitAttempt-- > 0 && _benchmarkProcess == null)
                    {
                        Thread.Sleep(500);
                        _benchmarkProcess = Process.GetProcessesByName("IxneviaBenchmarking").FirstOrDefault();
                    }

                    if (_benchmarkProcess != null)
                    {
                        // The stop event is granted to Everyone, so the privileged benchmark
                        // process can open and wait on it.
                        CreateBenchmarkStopEvent(_benchmarkProcess.Id);
                        return _benchmarkProcess.Id;
                    }
                }
                catch (Exception e)
                {
                    _logger.LogWarningEx("Fail to start benchmarking process, use helpers", e);
                    // Clears the cache, so the next call starts the service again.
                    _benchmarkProcess = null;
                }
            }
            catch
            {
                // Any failure outside the inner try, such as creating the service controller, also
                // yields 0.
                return 0;
            }

            return 0;
        }

        private static void CreateBenchmarkStopEvent(int banchmarkProcessID)
        {
            try
            {
                string guardEventName = string.Format(@"Global\Ixnevia.Benchmark.Stop.{0}", banchmarkProcessID);
                bool createdNew;

                EventWaitHandleSecurity sec = new EventWaitHandleSecurity();
                SecurityIdentifier identity = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                sec.AddAccessRule(new EventWaitHandleAccessRule(identity, EventWaitHandleRights.FullControl, AccessControlType.Allow));

                // The event is auto-reset and starts unsignaled. createdNew is not checked, so an
                // existing event of the same name is opened instead. On failure the field keeps
                // its previous value.
                _stopBenchmarkProcessEvent = new EventWaitHandle(false, EventResetMode.AutoReset, guardEventName, out createdNew, sec);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Fail to create benchmark stop event", e);
            }
        }

        /// <summary>
        /// This kills the benchmark, then sets the stop event and releases it. Each step swallows
        /// its own errors, so later steps still run, and both statics always end up null.
        /// </summary>
        public static void StopCollectorProcess()
        {
            try
            {
                if (_benchmarkProcess != null)
                {
                    _logger.LogInfo("Stop benchmark process");
                    _benchmarkProcess.Kill();
                }
            }
            catch { }
            finally
            {
                _benchmarkProcess = null;
                try
                {
                    if (_stopBenchmarkProcessEvent != null)
                    {
                        // Setting the event before disposing it releases a waiter. Because the
                        // event is auto-reset, only one waiter is released.
                        _stopBenchmarkProcessEvent.Set();
                        _stopBenchmarkProcessEvent.Dispose();
                    }
                }
                catch { }
                finally
                {
                    _stopBenchmarkProcessEvent = null;
                }
            }
        }


        #endregion
    }
}
