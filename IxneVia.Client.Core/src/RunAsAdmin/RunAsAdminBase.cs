/*
 * Runs a task in a separate updater process, possibly elevated, and reports the outcome through
 * the TaskComplete event, using one temporary file as the channel both ways. StartOnUpdater writes
 * the parameters as JSON to a new temp file whose name ends in the encoding name, then starts the
 * updater with "/RunAsAdmin", the calling type's name and that path. A one-second timer then polls
 * the same file for up to 30 seconds until it parses as a TaskCompleteResult. RunTaskWithResult
 * and ElavationNeeded are the other end: they recover the encoding from the file name and
 * overwrite the file with a result. An elevation-required result triggers at most one retry
 * through a UAC prompt.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Timers;
using Newtonsoft.Json;
using IxneVia.Client.CommonUtils;
using Timer = System.Timers.Timer;

namespace IxneVia.Client.Core.RunAsAdmin
{
    public abstract class RunAsAdminBase
    {
        /// <summary>
        /// Static, so all instances share one controller for the updater service; both
        /// AssureService and AttemptToStartUpdater create it lazily.
        /// </summary>
        protected static ServiceController s_IxneviaServiceController;

        /// <summary>
        /// Reason text written by ElavationNeeded; TaskCompleteResult.ElevationRequired is true
        /// only when the reason equals it exactly.
        /// </summary>
        private const string k_ElevationRequired = "Elevation required.";
        private Timer m_TaskCompletionTimer;
        private DateTime m_TimerStartTime;
        private string m_ConfigFile;
        /// <summary>
        /// Set by SetResult so RunTaskWithResult does not overwrite a result that DoWork already
        /// wrote.
        /// </summary>
        private bool m_WasResultSet;
        private bool m_TriggerUacIfRelevant;
        /// <summary>
        /// Set on the first UAC attempt and never reset, so after it every later StartOnUpdater
        /// call on this instance returns false.
        /// </summary>
        private bool m_AlreadyRetriedWithUac;
        /// <summary>
        /// Changes only the error text raised when the updater could not be started.
        /// </summary>
        private bool m_UserDeclinedUac;

        // Params for retry to start with UAC
        private object m_Params;
        /// <summary>
        /// Kept because the UAC retry is called from the timer handler, where the stack frame would
        /// give this base class instead of the subclass.
        /// </summary>
        private string m_TypeName;

        /// <summary>
        /// Must match between the writer and the reader of the shared file; set by StartOnUpdater
        /// on the caller side and by EnsureEncoding from the file name on the other.
        /// </summary>
        protected ODKv2API.eEncoding InternalEncoding;

        public abstract bool DoWork(string i_ConfigFileContents);
        public abstract bool StartTask(bool i_TriggerUacIfRelevant, ODKv2API.eEncoding i_Encoding, params object[] i_Params);

        protected void AssureService()
        {
            if (s_IxneviaServiceController == null)
            {
                s_IxneviaServiceController = new ServiceController("IxneviaUpdater");
            }
        }

        /// <summary>
        /// Unknown values fall back to UTF-8 without BOM; in UnicodeEncoding the first argument
        /// false selects little endian and the second chooses whether a BOM is written.
        /// </summary>
        public static Encoding GetEncodingFromInternalEncoding(ODKv2API.eEncoding i_InternalEncoding)
        {
            Encoding encoding;

            switch (i_InternalEncoding)
            {
                case ODKv2API.eEncoding.UTF8_NOBOM:
                    encoding = new UTF8Encoding(false);
                    break;
                case ODKv2API.eEncoding.UTF8_BOM:
                    encoding = new UTF8Encoding(true);
                    break;
                case ODKv2API.eEncoding.UTF16_LE_NOBOM:
                    encoding = new UnicodeEncoding(false, false);
                    break;
                case ODKv2API.eEncoding.UTF16_LE_BOM:
                    encoding = new UnicodeEncoding(false, true);
                    break;
                case ODKv2API.eEncoding.ASCII:
                    encoding = Encoding.ASCII;
                    break;
                default:
                    encoding = new UTF8Encoding(false);
                    break;
            }

            return encoding;
        }

        /// <summary>
        /// Builds a new Encoding object on each access from the current InternalEncoding.
        /// </summary>
        protected Encoding Encoding { get { return GetEncodingFromInternalEncoding(InternalEncoding); } }

        public event EventHandler<TaskCompleteEventArgs> TaskComplete;
        /// <summary>
        /// Holds the last start failure; an exception in StartOnUpdater is recorded here only, with
        /// no event raised.
        /// </summary>
        public TaskCompleteEventArgs TaskErrorArgs = new TaskCompleteEventArgs();

        /// <summary>
        /// Returns only whether the updater was launched; its task result is read later from the
        /// file.
        /// </summary>
        private bool AttemptToStartUpdater(string i_ClassName, string i_Commandline, bool i_TryWithUac)
        {
            if (!i_TryWithUac)
            {
                //First, try to start the service
                if (s_IxneviaServiceController == null)
                {
                    s_IxneviaServiceController = new ServiceController("IxneviaUpdater");
                }

                // Up to 20 attempts with 50 ms sleeps between them, so at most 950 ms spent
                // sleeping before giving up.
                for (int i = 0; i < 20; i++) //Try 20 times
                {
                    try
                    {
                        if (i > 0)
                        {
                            Thread.Sleep(50);
                        }

                        s_IxneviaServiceController.Start(new string[]
                            {"/RunAsAdmin", i_ClassName, i_Commandline});
                        return true;
                    }
                    catch
                    {
                        // failed to start, continue loop.
                    }
                }

                // Didn't succeed to start the service
                return false;
            }
            else
            {
                // Can't use service controller for UAC trigger

                string serviceName = "IxneviaUpdater.exe";
                // The updater executable is looked for in the parent of the folder that holds this
                // assembly.
                string updaterPath = Path.Combine(
                    new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).Parent
                        ?.FullName, serviceName);

                if (!File.Exists(updaterPath))
                {
                    return false;
                }

                // Each argument is quoted so paths with spaces stay whole; the "runas" verb makes
                // the shell ask for elevation.
                var processStartInfo = new ProcessStartInfo(updaterPath,
                    $"\"{"/RunAsAdmin"}\" \"{i_ClassName}\" \"{i_Commandline}\"")
                {
                    Verb = "runas"
                };
                try
                {
                    var process = ProcessHelper.Start(processStartInfo, false);
                    // Waits at most 5 seconds; the result only reports whether the updater was
                    // started (no process means none was). The task result itself is read from
                    // the file by the timer, which allows it 30 seconds.
                    process?.WaitForExit(5000);

                    return process != null;
                }
                catch (System.ComponentModel.Win32Exception e)
                {
                    if (e.NativeErrorCode == 1223)
                    {
                        // Mark the user's decline
                        m_UserDeclinedUac = true;
                    }

                    // For some reason can't invoke updater. Revert to non uac trigger.
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns true once the updater is running and the timer is polling; the real result
        /// arrives later through TaskComplete. On a start failure it deletes the file, raises
        /// TaskComplete with ElevationRequired set and returns false.
        /// </summary>
        protected bool StartOnUpdater(object i_Params, bool i_TriggerUacIfRelevant, ODKv2API.eEncoding i_Encoding,
            bool i_TryWithUac = false)
        {
            try
            {
                if (m_AlreadyRetriedWithUac)
                {
                    // Can only try twice. Once as regular and once as elevated.
                    return false;
                }

                if (i_TryWithUac)
                {
                    m_AlreadyRetriedWithUac = true;
                }

                // StackFrame(1) is the method that called this one, so the subclass calling from
                // StartTask sends its own type name, which the updater is given as the class to
                // run.
                string typeName = i_TryWithUac ? m_TypeName : new StackFrame(1).GetMethod().DeclaringType.Name;

                // Stored so the timer can repeat the same request with UAC.
                m_TriggerUacIfRelevant = i_TriggerUacIfRelevant;
                InternalEncoding = i_Encoding;
                m_Params = i_Params;
                m_TypeName = typeName;


                string configFile;
                // The name's "_" plus enum name suffix, for example "_UTF8_BOM", is what
                // EnsureEncoding later parses back.
                do
                {
                    configFile = Path.Combine(HelperCommonConfiguration.TempFolder,
                        Path.GetRandomFileName() + "_" + i_Encoding);
                } while (File.Exists(configFile));

                string commandline = JsonConvert.SerializeObject(i_Params);
                // While the file still holds these parameters, parsing it as a TaskCompleteResult
                // usually throws because "result" is required, so the timer keeps waiting.
                File.WriteAllText(configFile, commandline, Encoding);
                if (!AttemptToStartUpdater(typeName, configFile, i_TryWithUac))
                {
                    if (File.Exists(configFile))
                    {
                        File.Delete(configFile);
                    }

                    // Start failures always report ElevationRequired as true.
                    TaskComplete?.Invoke(this,
                        TaskErrorArgs = new TaskCompleteEventArgs
                        {
                            IsSuccessful = false,
                            Error = m_UserDeclinedUac ? "User declined elevation request." : "Couldn't not execute task.",
                            ElevationRequired = true
                        });
                    return false;
                }

                m_ConfigFile = configFile;
                // System.Timers.Timer raises Elapsed on pool threads, so ticks may overlap; the
                // handler serializes them with m_TimerSync.
                m_TaskCompletionTimer =
                    new Timer()
                    {
                        Interval = 1000,
                        AutoReset = true
                    };
                m_TaskCompletionTimer.Elapsed += new ElapsedEventHandler(TaskCompletionTimerOnElapsed);
                // The 30-second timeout is counted from here, and the UAC retry restarts it.
                m_TimerStartTime = DateTime.Now;

                m_TaskCompletionTimer.Start();

                return true;
            }

            catch (Exception e)
            {
                TaskErrorArgs = new TaskCompleteEventArgs
                {
                    IsSuccessful = false,
                    Error = e.Message
                };
            }

            return false;
        }

        private readonly object m_TimerSync = new object();
        /// <summary>
        /// Each tick either times out, keeps waiting, or stops the timer, deletes the file and
        /// reports or retries; setting the timer field to null makes any tick already queued return
        /// at once.
        /// </summary>
        private void TaskCompletionTimerOnElapsed(object i_Sender, ElapsedEventArgs i_ElapsedEventArgs)
        {
            lock (m_TimerSync)
            {
                if (m_TaskCompletionTimer == null)
                    return; // Already stopped
                if ((DateTime.Now - m_TimerStartTime).TotalSeconds >= 30)
                {
                    // Arrived to timeout
                    m_TaskCompletionTimer.Stop();
                    m_TaskCompletionTimer = null;
                    TaskComplete?.Invoke(this,
                        new TaskCompleteEventArgs
                        {
                            IsSuccessful = false,
                            Error = "Unknown error"
                        });

                    if (File.Exists(m_ConfigFile))
                    {
                        File.Delete(m_ConfigFile);
                    }

                    return;
                }

                // Checking if the updater reported some result
                try
                {
                    // Throws while the file holds the parameters or a partly written result, which
                    // the catch below treats as not ready yet.
                    TaskCompleteResult result = JsonConvert.DeserializeObject<TaskCompleteResult>(File.ReadAllText(m_ConfigFile, Encoding));
                    if (result == null)
                        return; // The file may still be empty; check again on the next tick.

                    // Stopped before the retry so the old timer can no longer fire while
                    // StartOnUpdater replaces the field with a new one.
                    m_TaskCompletionTimer.Stop();
                    m_TaskCompletionTimer = null;

                    if (File.Exists(m_ConfigFile))
                    {
                        File.Delete(m_ConfigFile);
                    }

                    // With no subscriber the UAC retry is also skipped.
                    if (TaskComplete == null)
                        return; // No one subscribed to this event.

                    // Retries only if the other end wrote the elevation-required reason, the
                    // caller allowed UAC and no retry happened yet; a retry that cannot start
                    // raises its own failure event from StartOnUpdater.
                    if (!result.IsSuccessful && result.ElevationRequired && m_TriggerUacIfRelevant && !m_AlreadyRetriedWithUac)
                    {
                        // Can retry with UAC
                        StartOnUpdater(m_Params, true, InternalEncoding, true);
                    }
                    else
                    {
                        TaskComplete?.Invoke(this,
                            new TaskCompleteEventArgs
                            {
                                IsSuccessful = result.IsSuccessful,
                                Content = result.Content,
                                Error = result.IsSuccessful ? "" : result.Reason,
                                ElevationRequired = result.ElevationRequired
                            });
                    }
                }
                catch
                {
                    // Nothing to do. 
                    // The updater hasn't written a complete result yet.
                    return;
                }
            }
        }

        /// <summary>
        /// Overwrites the parameters in m_ConfigFile, so RunTaskWithResult must have set the path
        /// and encoding first; DoWork may call this to return content.
        /// </summary>
        public void SetResult(bool i_Result, string i_Content = null, string i_Error = "")
        {
            m_WasResultSet = true;
            var result = JsonConvert.SerializeObject(i_Result
                           ? new TaskCompleteResult { Result = "success", Content = i_Content }
                           : new TaskCompleteResult { Result = "error", Reason = i_Error });
            File.WriteAllText(m_ConfigFile, result, Encoding);
        }

        /// <summary>
        /// Order matters: the encoding comes from the file name and must be set before the file is
        /// read; if DoWork set no result, its bool is written with empty content.
        /// </summary>
        protected void RunTaskWithResult(string i_ConfigFile)
        {
            m_ConfigFile = i_ConfigFile;
            EnsureEncoding(i_ConfigFile);

            string configFileContent = File.ReadAllText(i_ConfigFile, Encoding);
            bool result = DoWork(configFileContent);
            if (m_WasResultSet == false)
            {
                SetResult(result, "", "");
            }
        }

        /// <summary>
        /// The caller's timer reads this as ElevationRequired and, if allowed, retries once through
        /// UAC.
        /// </summary>
        protected void ElavationNeeded(string i_ConfigFile)
        {
            EnsureEncoding(i_ConfigFile);
            File.WriteAllText(i_ConfigFile, JsonConvert.SerializeObject(new TaskCompleteResult()
                {
                    Result = "error",
                    Reason = k_ElevationRequired
                }),
                Encoding);
        }

        private void EnsureEncoding(string i_ConfigFile)
        {
            // StartOnUpdater builds names as "<random>_<enum name>" and the random part holds no
            // underscore, so the encoding is the file name after its first underscore (the enum
            // names hold underscores themselves); Enum.Parse throws if it is not a member name.
            var fileName = Path.GetFileName(i_ConfigFile);
            var encoding = fileName.Substring(fileName.IndexOf('_') + 1);

            InternalEncoding = (ODKv2API.eEncoding) Enum.Parse(typeof(ODKv2API.eEncoding), encoding);

        }

        public class TaskCompleteEventArgs : EventArgs
        {
            public bool IsSuccessful { get; set; }

            public bool ElevationRequired { get; set; }

            public string Content { get; set; }

            public string Error { get; set; }
        }

        public class TaskCompleteResult
        {
            /// <summary>
            /// Required.Always makes parsing fail without a "result" member, which is how the
            /// poller tells parameters from a finished result.
            /// </summary>
            [JsonProperty("result", Required = Required.Always)]
            public string Result;
            
            [JsonProperty("reason")]
            public string Reason;
            
            [JsonProperty("content")]
            public string Content;

            [JsonIgnore]
            public bool IsSuccessful => Result == "success";
            
            /// <summary>
            /// True only for the exact reason written by ElavationNeeded.
            /// </summary>
            public bool ElevationRequired => Reason == k_ElevationRequired;
        }
    }
}
