using System;
using System.Collections.Generic;

namespace IxneVia.Client.CommonUtils.Logging
{
    /// <summary>
    /// Larger values are less severe: a writer drops what sorts above its threshold, and None
    /// writes nothing.
    /// </summary>
    public enum LoggerSeverity
    {
        None,
        Critical,
        Error,
        Warning,
        Information,
        Verbose
    }

    /// <summary>
    /// Which log files go with a support report.
    /// </summary>
    [Flags]
    public enum eLogAttachmentOptions
    {
        None = 0,
        ClientLog = 1,
        ServerLog = 2,
        AllClient = ClientLog | ServerLog
    }

    /// <summary>
    /// Named values appended to a log line as "key - value".
    /// </summary>
    public class CustomValues : Dictionary<string, string>
    {
    }

    /// <summary>
    /// The writer behind every Logger. The last flag of Log asks for the memory statistics to be
    /// appended to the line.
    /// </summary>
    public interface IOutputLogger
    {
        LoggerSeverity Severity { get; set; }
        ILoggerMemoryStatProvider MemoryStatsProvider { get; set; }
        void Log(string i_Title, string i_Message, LoggerSeverity i_Severity, bool i_AddMemoryStats);
        void Flush();
        void Close();
    }

    /// <summary>
    /// Extra diagnostic fields attached to log entries.
    /// </summary>
    public interface IAdditionalInfo
    {
        IDictionary<string, object> GetInfo();
    }

    /// <summary>
    /// Supplies the memory figures appended to severe log lines.
    /// </summary>
    public interface ILoggerMemoryStatProvider
    {
        string GetMemoryStats();
    }

    /// <summary>
    /// Writer of a Logger made without one (e.g. in a static field, before LogHelper.InitLogger):
    /// it drops every line until the shared writer exists, then writes through it.
    /// </summary>
    public class OutputLoggerDummy : IOutputLogger
    {
        private LoggerSeverity m_Severity = LoggerSeverity.None;
        private ILoggerMemoryStatProvider m_MemoryStatsProvider;

        public LoggerSeverity Severity
        {
            get { return LogHelper.Writer?.Severity ?? m_Severity; }
            set { m_Severity = value; }
        }

        public ILoggerMemoryStatProvider MemoryStatsProvider
        {
            get { return LogHelper.Writer?.MemoryStatsProvider ?? m_MemoryStatsProvider; }
            set { m_MemoryStatsProvider = value; }
        }

        public void Log(string i_Title, string i_Message, LoggerSeverity i_Severity, bool i_AddMemoryStats)
        {
            LogHelper.Writer?.Log(i_Title, i_Message, i_Severity, i_AddMemoryStats);
        }

        public void Flush()
        {
            LogHelper.Writer?.Flush();
        }

        public void Close() { }
    }

    /// <summary>
    /// Info provider with no fields.
    /// </summary>
    public class AdditionalInfoDummy : IAdditionalInfo
    {
        public IDictionary<string, object> GetInfo()
        {
            return new Dictionary<string, object>();
        }
    }
}
