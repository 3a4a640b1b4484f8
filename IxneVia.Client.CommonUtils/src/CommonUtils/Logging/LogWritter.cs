using System;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace IxneVia.Client.CommonUtils.Logging
{
    /// <summary>
    /// Plain file writer, used when log4net cannot be set up. One file per prefix in the log
    /// folder; each line is "date [thread] LEVEL title - message".
    /// </summary>
    public class LogWritter : IOutputLogger
    {
        private const string k_DebugRegistryKey = @"Software\Ixnevia\Ixnevia\Debug";

        private readonly object m_Sync = new object();
        private readonly string m_LogFilename;
        private StreamWriter m_Writer;

        public LogWritter(string i_LogPath, string i_LogPrefix, bool i_AppendToFile)
        {
            Directory.CreateDirectory(i_LogPath);
            m_LogFilename = Path.Combine(i_LogPath, i_LogPrefix + ".log");
            m_Writer = new StreamWriter(new FileStream(m_LogFilename, i_AppendToFile ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite), Encoding.UTF8);
            m_Writer.AutoFlush = true;
            Severity = LoggerSeverity.Information;
        }

        public string getLogFilename()
        {
            return m_LogFilename;
        }

        public LoggerSeverity Severity { get; set; }

        public ILoggerMemoryStatProvider MemoryStatsProvider { get; set; }

        /// <summary>
        /// Turns on verbose lines for the rest of the session (--verbose-log).
        /// </summary>
        public void SetVerboseOverride()
        {
            Severity = LoggerSeverity.Verbose;
        }

        /// <summary>
        /// True when the named DWORD under the client's Debug registry key is non-zero; off when
        /// the key or value is missing.
        /// </summary>
        public static bool GetDebugLogEnabledFor(string i_Name)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(k_DebugRegistryKey, false))
                {
                    object value = key?.GetValue(i_Name);
                    return value != null && Convert.ToInt32(value) != 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Log(string i_Title, string i_Message, LoggerSeverity i_Severity, bool i_AddMemoryStats)
        {
            if (i_Severity == LoggerSeverity.None || i_Severity > Severity)
            {
                return;
            }

            string message = i_Message;
            var memoryStats = MemoryStatsProvider;
            if (i_AddMemoryStats && memoryStats != null)
            {
                message += " " + memoryStats.GetMemoryStats();
            }

            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss,fff} [{1}] {2,-11} {3} - {4}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId, i_Severity.ToString().ToUpperInvariant(), i_Title, message);
            lock (m_Sync)
            {
                m_Writer?.WriteLine(line);
            }
        }

        public void Flush()
        {
            lock (m_Sync)
            {
                m_Writer?.Flush();
            }
        }

        public void Close()
        {
            lock (m_Sync)
            {
                m_Writer?.Dispose();
                m_Writer = null;
            }
        }
    }
}
