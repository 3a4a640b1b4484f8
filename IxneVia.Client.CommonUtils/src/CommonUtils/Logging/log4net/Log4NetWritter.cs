using System;
using System.Collections.Generic;
using System.IO;

namespace IxneVia.Client.CommonUtils.Logging.log4net
{
    /// <summary>
    /// Writes log lines through a log4net rolling file appender of its own repository, so each
    /// writer keeps its own file. The constructor flags are the appender's AppendToFile,
    /// MaxSizeRollBackups and StaticLogFileName.
    /// </summary>
    public class Log4NetWritter : IOutputLogger
    {
        private const string k_Pattern = "%date{yyyy-MM-dd HH:mm:ss,fff} [%thread] %-5level %logger - %message%newline";

        private readonly global::log4net.Repository.ILoggerRepository m_Repository;
        private readonly global::log4net.Appender.RollingFileAppender m_Appender;
        private readonly Dictionary<string, global::log4net.Core.ILogger> m_Loggers = new Dictionary<string, global::log4net.Core.ILogger>();
        private LoggerSeverity m_Severity = LoggerSeverity.Information;

        public Log4NetWritter(string i_LogPath, string i_LogPrefix, bool i_AppendToFile, int i_MaxSizeRollBackups, bool i_StaticLogFileName)
        {
            Directory.CreateDirectory(i_LogPath);
            var layout = new global::log4net.Layout.PatternLayout(k_Pattern);
            layout.ActivateOptions();
            m_Appender = new global::log4net.Appender.RollingFileAppender
            {
                File = Path.Combine(i_LogPath, i_LogPrefix + ".log"),
                AppendToFile = i_AppendToFile,
                MaxSizeRollBackups = i_MaxSizeRollBackups,
                StaticLogFileName = i_StaticLogFileName,
                RollingStyle = global::log4net.Appender.RollingFileAppender.RollingMode.Size,
                MaximumFileSize = "10MB",
                LockingModel = new global::log4net.Appender.FileAppender.MinimalLock(),
                Layout = layout
            };
            m_Appender.ActivateOptions();
            m_Repository = global::log4net.LogManager.CreateRepository(i_LogPrefix + "_" + Guid.NewGuid().ToString("N"));
            global::log4net.Config.BasicConfigurator.Configure(m_Repository, m_Appender);
            m_Repository.Threshold = global::log4net.Core.Level.All;
        }

        public string FullLogPath => m_Appender.File;

        public ILoggerMemoryStatProvider MemoryStatsProvider { get; set; }

        public LoggerSeverity Severity
        {
            get { return m_Severity; }
            set { m_Severity = value; }
        }

        /// <summary>
        /// Turns on verbose lines for the rest of the session (--verbose-log).
        /// </summary>
        public void SetVerboseOverride()
        {
            m_Severity = LoggerSeverity.Verbose;
        }

        public void Log(string i_Title, string i_Message, LoggerSeverity i_Severity, bool i_AddMemoryStats)
        {
            if (i_Severity == LoggerSeverity.None || i_Severity > m_Severity)
            {
                return;
            }

            string message = i_Message;
            var memoryStats = MemoryStatsProvider;
            if (i_AddMemoryStats && memoryStats != null)
            {
                message += " " + memoryStats.GetMemoryStats();
            }

            GetLogger(i_Title ?? string.Empty).Log(typeof(Log4NetWritter), ToLevel(i_Severity), message, null);
        }

        private global::log4net.Core.ILogger GetLogger(string i_Title)
        {
            lock (m_Loggers)
            {
                global::log4net.Core.ILogger logger;
                if (!m_Loggers.TryGetValue(i_Title, out logger))
                {
                    logger = m_Repository.GetLogger(i_Title);
                    m_Loggers[i_Title] = logger;
                }
                return logger;
            }
        }

        private static global::log4net.Core.Level ToLevel(LoggerSeverity i_Severity)
        {
            switch (i_Severity)
            {
                case LoggerSeverity.Critical:
                    return global::log4net.Core.Level.Fatal;
                case LoggerSeverity.Error:
                    return global::log4net.Core.Level.Error;
                case LoggerSeverity.Warning:
                    return global::log4net.Core.Level.Warn;
                case LoggerSeverity.Information:
                    return global::log4net.Core.Level.Info;
                default:
                    return global::log4net.Core.Level.Debug;
            }
        }

        public void Flush()
        {
            m_Appender.Flush(5000);
        }

        public void Close()
        {
            m_Repository.Shutdown();
        }
    }
}
