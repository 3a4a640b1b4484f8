/*
 * Runs Purplizer.exe as a hidden child process with redirected standard input and output, sends it
 * text lines and raises events for the lines it prints. Start finds the executable, first under
 * the current directory and then under HelperConstants.DllDirectory, builds the Process in
 * initProcessObject and begins asynchronous line reading. Each output line reaches
 * m_Process_OutputDataReceived, which updates PurplizerProcessState and passes the line to
 * processData. With debug on, text between the two markers is gathered and raised through
 * DebugOutReceived, and other lines go to DataReceived. A null line ends the session through Done,
 * after which Start has to build a new process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    public class PurpelizerInputOutputWrapper
    {
        /// <summary>
        /// Opens a debug block, but only when a line begins with it.
        /// </summary>
        private const string k_DebugOutPrefix = "[DEBUGOUT_START]";
        /// <summary>
        /// Closes a debug block wherever it appears in a line; the text before it is kept.
        /// </summary>
        private const string k_DebugOutSuffix = "[DEBUGOUT_END]";

        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        /// <summary>
        /// Built by initProcessObject and set to null atomically in Done, which can run on the
        /// output callback thread.
        /// </summary>
        private Process m_Process;
        /// <summary>
        /// Captured after the process starts; WriteLine writes to its BaseStream directly rather
        /// than through the writer.
        /// </summary>
        private StreamWriter m_Input;
        
        private string m_PurplizerDir;
        private string m_PurplizerDirFile;

        /// <summary>
        /// Set by Start; it chooses both the -debug argument and whether processData looks for the
        /// markers.
        /// </summary>
        private bool m_DebugEnabled = false;

        /// <summary>
        /// True from a start marker until the matching end marker, while m_currentDebug gathers the
        /// text in between.
        /// </summary>
        private bool m_InDebug = false;
        private string m_currentDebug = "";

        private PurpelizerDataReceivedEventHandler m_DataReceived;
        private PurpelizerDataReceivedEventHandler m_DebugOutReceived;
        private EventHandler m_ProcessStatusChanged;

        private ePurplizerProcessState m_PurplizerProcessState = ePurplizerProcessState.NotRunning;

        public PurpelizerInputOutputWrapper()
        {
            
        }

        private void initProcessObject(string i_Dir, string i_File)
        {
            this.m_Process = new Process();
            this.m_Process.StartInfo.CreateNoWindow = true;
            this.m_Process.StartInfo.UseShellExecute = false;
            this.m_Process.StartInfo.RedirectStandardOutput = true;
            this.m_Process.StartInfo.RedirectStandardInput = true;
            this.m_Process.StartInfo.FileName = i_File;
            // Gives "-single", or "-single -debug" when debug is on.
            this.m_Process.StartInfo.Arguments = "-single" + (this.m_DebugEnabled ? " -debug" : "");
            // Output is read as UTF-16, while WriteLine sends UTF-8, so the two directions use
            // different encodings.
            this.m_Process.StartInfo.StandardOutputEncoding = Encoding.Unicode;
            this.m_Process.StartInfo.WorkingDirectory = i_Dir;
            // Subscribed before Start, so the handler is already in place when BeginOutputReadLine
            // delivers the first line.
            this.m_Process.OutputDataReceived += new DataReceivedEventHandler(m_Process_OutputDataReceived);
        }

        public void Start(bool i_Debug)
        {
            try
            {
                m_DebugEnabled = i_Debug;

                m_PurplizerDir = Path.Combine(Environment.CurrentDirectory, "Purplizer");
                m_PurplizerDirFile = Path.Combine(m_PurplizerDir, "Purplizer.exe");

                if (!File.Exists(this.m_PurplizerDirFile))
                {
                    m_PurplizerDir = Path.Combine(HelperConstants.DllDirectory, "Purplizer");
                    m_PurplizerDirFile = Path.Combine(m_PurplizerDir, "Purplizer.exe");

                    if (!File.Exists(this.m_PurplizerDirFile))
                    {
                        s_Logger.LogError("Purplizer process not found at: " + this.m_PurplizerDirFile);
                        // Execution goes on after this point, so starting the missing file throws
                        // and the catch sets the state to NotRunning.
                        PurplizerProcessState = ePurplizerProcessState.NotFound;
                    }
                }

                initProcessObject(m_PurplizerDir, m_PurplizerDirFile);

                // Stays Loading until the first output line arrives and sets Running.
                PurplizerProcessState = ePurplizerProcessState.Loading;
                m_Process.Start();

                // StandardInput is only available once the process has started.
                m_Input = m_Process.StandardInput;

                // From here on, lines arrive on a background thread through
                // m_Process_OutputDataReceived.
                m_Process.BeginOutputReadLine();
                
            }
            catch (Exception ex)
            {
                PurplizerProcessState = ePurplizerProcessState.NotRunning;
                s_Logger.HandleCatch(ex, "Unable to launch Purplizer process", false);
                // The failure is logged and then handed on to the caller.
                throw ex;
            }

        }

        public void WriteLine(string i_Line)
        {
            // For example, "abc" becomes five bytes, a, b, c, CR and LF; a non-ASCII character
            // takes more than one byte.
            byte[] dataToWrite = Encoding.UTF8.GetBytes(i_Line + "\r\n");
            m_Input.BaseStream.Write(dataToWrite, 0, dataToWrite.Length);
            // Flushing makes the child get the line at once instead of when a buffer fills.
            m_Input.BaseStream.Flush();
        }

        /// <summary>
        /// Leaves m_Process null, so WriteLine after this throws and another Done does nothing;
        /// Start builds a new process object.
        /// </summary>
        public void Done()
        {
            // Only one caller gets the non-null process, so if Done runs from both the output
            // callback and another thread, only one of them cancels and disposes.
            Process process = System.Threading.Interlocked.Exchange<Process>(ref m_Process, null);
            if (process == null)
            {
                return;
            }
            // Reading is stopped before the handler is removed and the process is disposed.
            process.CancelOutputRead();
            process.OutputDataReceived -= new DataReceivedEventHandler(m_Process_OutputDataReceived);
            process.Dispose();
        }

        void m_Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data == null) // means that process has been exited
            {
                // Done runs inside the output callback itself, and then the state change raises
                // ProcessStatusChanged.
                Done();
                PurplizerProcessState = ePurplizerProcessState.NotRunning;
            }
            else
            {
                // Set on every line, but the setter skips unchanged values, so only the first line
                // raises the event.
                PurplizerProcessState = ePurplizerProcessState.Running;
                processData(e.Data);
            }
        }

        /// <summary>
        /// Example with debug on: "[DEBUGOUT_START]abc", then "def", then "gh[DEBUGOUT_END]" raises
        /// DebugOutReceived once with "abcdefgh". Lines are joined with no separator.
        /// </summary>
        private void processData(string i_Data)
        {
            if (this.m_DebugEnabled)
            {
                if (i_Data.StartsWith(k_DebugOutPrefix))
                {
                    m_InDebug = true;
                    m_currentDebug = "";
                    // Recursing on the rest of the line lets one line hold both markers:
                    // "[DEBUGOUT_START]x[DEBUGOUT_END]" yields "x".
                    processData(i_Data.Substring(k_DebugOutPrefix.Length));
                }
                else if (i_Data.Contains(k_DebugOutSuffix))
                {
                    // This also runs when no start marker was seen. After an earlier block
                    // m_currentDebug is null, and concatenating null gives just the new text.
                    m_currentDebug += i_Data.Substring(0, i_Data.IndexOf(k_DebugOutSuffix));

                    if (!i_Data.EndsWith(k_DebugOutSuffix))
                    {
                        // Text after the end marker is only traced and never raised.
                        Trace.WriteLine("Getting data after debug out suffix");
                    }

                    onDebugOutReceived(new PurpelizerDataReceivedEventArgs() { Data = m_currentDebug });
                    m_InDebug = false;
                    m_currentDebug = null;
                }
                else if (m_InDebug)
                {
                    m_currentDebug += i_Data;
                }
                else
                {
                    // Lines outside a debug block go to DataReceived unchanged.
                    onDataReceivedEventArgs(new PurpelizerDataReceivedEventArgs() { Data = i_Data });
                }
            }
            else
            {
                onDataReceivedEventArgs(new PurpelizerDataReceivedEventArgs() { Data = i_Data });
            }
            
        }

        #region Events
        /// <summary>
        /// Add and remove read the current delegate, build the combined or reduced one and store it
        /// with CompareExchange. If another thread changed the field in between, they retry.
        /// </summary>
        public event PurpelizerDataReceivedEventHandler DataReceived
        {
            add
            {
                PurpelizerDataReceivedEventHandler i_WaitHandler;
                PurpelizerDataReceivedEventHandler i_ObjCopy;
                do
                {
                    i_WaitHandler = this.m_DataReceived;
                    i_ObjCopy = (PurpelizerDataReceivedEventHandler)System.Delegate.Combine(i_WaitHandler, value);
                }
                while (i_WaitHandler != System.Threading.Interlocked.CompareExchange<PurpelizerDataReceivedEventHandler>(ref this.m_DataReceived, i_ObjCopy, i_WaitHandler));
            }
            remove
            {
                PurpelizerDataReceivedEventHandler i_WaitHandler;
                PurpelizerDataReceivedEventHandler i_ObjCopy;
                do
                {
                    i_WaitHandler = this.m_DataReceived;
                    i_ObjCopy = (PurpelizerDataReceivedEventHandler)System.Delegate.Remove(i_WaitHandler, value);
                }
                while (i_WaitHandler != System.Threading.Interlocked.CompareExchange<PurpelizerDataReceivedEventHandler>(ref this.m_DataReceived, i_ObjCopy, i_WaitHandler));
            }
        }

        /// <summary>
        /// Runs on the thread that delivers process output.
        /// </summary>
        private void onDataReceivedEventArgs(PurpelizerDataReceivedEventArgs e)
        {
            if (this.m_DataReceived != null)
            {
                this.m_DataReceived(this, e);
            }
        }

        /// <summary>
        /// Receives each finished debug block, with the markers removed, using the same retry
        /// pattern as DataReceived.
        /// </summary>
        public event PurpelizerDataReceivedEventHandler DebugOutReceived
        {
            add
            {
                PurpelizerDataReceivedEventHandler i_WaitHandler;
                PurpelizerDataReceivedEventHandler i_ObjCopy;
                do
                {
                    i_WaitHandler = this.m_DebugOutReceived;
                    i_ObjCopy = (PurpelizerDataReceivedEventHandler)System.Delegate.Combine(i_WaitHandler, value);
                }
                while (i_WaitHandler != System.Threading.Interlocked.CompareExchange<PurpelizerDataReceivedEventHandler>(ref this.m_DebugOutReceived, i_ObjCopy, i_WaitHandler));
            }
            remove
            {
                PurpelizerDataReceivedEventHandler i_WaitHandler;
                PurpelizerDataReceivedEventHandler i_ObjCopy;
                do
                {
                    i_WaitHandler = this.m_DebugOutReceived;
                    i_ObjCopy = (PurpelizerDataReceivedEventHandler)System.Delegate.Remove(i_WaitHandler, value);
                }
                while (i_WaitHandler != System.Threading.Interlocked.CompareExchange<PurpelizerDataReceivedEventHandler>(ref this.m_DebugOutReceived, i_ObjCopy, i_WaitHandler));
            }
        }

        private void onDebugOutReceived(PurpelizerDataReceivedEventArgs e)
        {
            if (this.m_DebugOutReceived != null)
            {
                this.m_DebugOutReceived(this, e);
            }
        }


        /// <summary>
        /// Occurs when our process changes its status.
        /// </summary>
        public event EventHandler ProcessStatusChanged
        {
            add
            {
                EventHandler i_WaitHandler;
                EventHandler i_ObjCopy;
                do
                {
                    i_WaitHandler = this.m_ProcessStatusChanged;
                    i_ObjCopy = (EventHandler)System.Delegate.Combine(i_WaitHandler, value);
                }
                while (i_WaitHandler != System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.m_ProcessStatusChanged, i_ObjCopy, i_WaitHandler));
            }
            remove
            {
                EventHandler i_WaitHandler;
                EventHandler i_ObjCopy;
                do
                {
                    i_WaitHandler = this.m_ProcessStatusChanged;
                    i_ObjCopy = (EventHandler)System.Delegate.Remove(i_WaitHandler, value);
                }
                while (i_WaitHandler != System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.m_ProcessStatusChanged, i_ObjCopy, i_WaitHandler));
            }
        }

        /// <summary>
        /// Raised only from the PurplizerProcessState setter.
        /// </summary>
        private void onProcessStatusChanged(EventArgs e)
        {
            if (this.m_ProcessStatusChanged != null)
            {
                this.m_ProcessStatusChanged(this, e);
            }
        }
#endregion


        /// <summary>
        /// The setter raises ProcessStatusChanged only when the value actually changes.
        /// </summary>
        public ePurplizerProcessState PurplizerProcessState
        {
            get
            {
                return m_PurplizerProcessState;
            }
            set
            {
                if (value != m_PurplizerProcessState)
                {
                    m_PurplizerProcessState = value;
                    onProcessStatusChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Holds the value passed to the most recent Start.
        /// </summary>
        public bool DebugEnabled
        {
            get
            {
                return m_DebugEnabled;
            }
        }
    }
}
