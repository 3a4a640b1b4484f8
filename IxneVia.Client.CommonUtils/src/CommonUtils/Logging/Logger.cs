/*
 * Writes messages through one IOutputLogger and forwards errors and criticals to the server logger
 * that ServerLogHelper provides; exception reports go to a LogItemsService. Most public methods
 * call LogServer first, then a local Log overload. LogServer drops warning, information and
 * verbose, and any call made while NetLoggingEnabled is false or no server logger exists. The
 * format overload of Log drops messages more detailed than the writer's severity. The last
 * argument to the writer's Log is true only for severities that compare below Warning.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using IxneVia.Client.CommonUtils.Logging.log4net;
using System.Collections;

namespace IxneVia.Client.CommonUtils.Logging
{
    public class Logger : ILogger
    {

        /// <summary>
        /// Exposed through Path and also handed to the LogItemsService.
        /// </summary>
        private readonly string m_Path;
        private readonly string m_Title;
        /// <summary>
        /// Dispose closes this writer even when it is the shared one that LogHelper handed out.
        /// </summary>
        protected readonly IOutputLogger m_Logger;
        private LogItemsService m_LogItems;
        private IAdditionalInfo m_Info;
        public bool SendingLogsInProgress { get; set; }

        /// <summary>False: nothing this logger logs is forwarded to the server logger.</summary>
        public bool NetLoggingEnabled { get; set; } = true;

        /// <summary>False: a logged exception is written as its type and message only.</summary>
        public bool StackTraceEnabled { get; set; } = true;

        public string Path
        {
            get { return m_Path; }
        }

        private eLogAttachmentOptions m_LogAttachmentOptions = eLogAttachmentOptions.AllClient;

        public Logger(string i_Path, IOutputLogger i_Logger, IAdditionalInfo i_Info, string i_Title)
        {
            m_Path = i_Path;
            m_Title = i_Title;

            if (i_Logger != null)
            {
                m_Logger = i_Logger;
            }
            else
            {
                m_Logger = new OutputLoggerDummy();
            }

            if (i_Info != null)
            {
                m_Info = i_Info;
            }
            else
            {
                m_Info = new AdditionalInfoDummy();
            }

            // Built with the same path; LogItemAsync, LogExceptionAsync and the HandleClient
            // methods send their reports through it.
            m_LogItems = new LogItemsService(i_Path, null);

        }

        public eLogAttachmentOptions LogAttachmentOptions
        {
            get { return m_LogAttachmentOptions; }
            set { m_LogAttachmentOptions = value; }
        }

        public void Dispose()
        {
            m_Logger?.Close();
            GC.SuppressFinalize(this);

        }

        private delegate void AsyncAction();

        public static string ToLongString(Exception i_This)
        {
            return formatException(i_This);
        }

        public static string ToLongString(IDictionary i_This)
        {
            return formatExceptionData(i_This);
        }

        /// <summary>
        /// Entries are appended with no separator between them. For example, entries a→1 and b→2
        /// give "a: 1b: 2", in enumeration order.
        /// </summary>
        private static string formatExceptionData(IDictionary i_ExceptionData)
        {
            string tempFormat = "{0}: {1}";
            StringBuilder sb = new StringBuilder();
            foreach (DictionaryEntry de in i_ExceptionData)
            {
                sb.AppendFormat(tempFormat, de.Key, de.Value);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes type, message, stack trace and Data, then recurses into the inner exception, so
        /// each nested level appears inside an "InnerException" block. A null exception gives an
        /// empty string.
        /// </summary>
        private static string formatException(Exception ex)
        {
            StringBuilder exTrace = new StringBuilder();

            string extmp = "\r\nException: {0}\r\nMessage:\r\n{1}\r\nStackTrace:\r\n{2}\r\nData:\r\n{3}\r\n\r\n";
            if (ex != null)
            {
                string extData = null;

                if (ex.Data != null)
                {
                    extData = ToLongString(ex.Data);
                }
                exTrace.AppendFormat(extmp, ex.GetType(), ex.Message, ex.StackTrace, extData);
                if (ex.InnerException != null)
                {
                    exTrace.AppendFormat("\r\n    ------------ InnerException: ------------ \r\n    {0}\r\n\r\n", formatException(ex.InnerException));
                }
            }
            return exTrace.ToString();
        }

        private string computeAdditionalInfo()
        {
            StringBuilder result = new StringBuilder();

            if (m_Info != null)
            {
                var info = m_Info.GetInfo();
                foreach (string key in info.Keys)
                {
                    result.Append(String.Format("{0}: {1}\n", key, info[key]));
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Filters by severity first. With exactly one Exception argument, the message is not used
        /// as a format string: the exception is appended after ": ", as full ToString when
        /// StackTraceEnabled is true, otherwise as type and message. Any other arguments go through
        /// String.Format, so placeholders in the message must match them. With no arguments the
        /// message is written as is, and braces in it are harmless.
        /// </summary>
        public void Log(LoggerSeverity i_Severity, string i_Message, bool disable_mem, params object[] i_Args)
        {
            if (i_Severity > m_Logger.Severity)
            {
                return;
            }
            string message = i_Message;
            if (i_Args != null)
            {
                if (i_Args.Length == 1 && i_Args[0] is Exception)
                {
                    var ex = (Exception)i_Args[0];
                    message += ": " + (StackTraceEnabled ? ex.ToString() : ex.GetType() + ": " + ex.Message);
                }
                else if (i_Args.Length > 0)
                {
                    message = String.Format(i_Message, i_Args);
                }
            }
            // Example: Error with disable_mem false passes true; Warning passes false whatever
            // disable_mem is.
            m_Logger.Log(m_Title, message, i_Severity, !disable_mem && (i_Severity < LoggerSeverity.Warning));
        }


        public void LogInfo(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null)
        {
            LogServer(LoggerSeverity.Information, i_Preview, i_Message, i_SubSystem, i_CustomValues);
            Log(LoggerSeverity.Information, i_Preview, i_Message, i_SubSystem, i_CustomValues);
        }

        /// <summary>
        /// A single Exception argument is routed to LogInfoEx, which puts the exception text into
        /// the server custom values.
        /// </summary>
        public void LogInfo(string i_Message, params object[] i_Args)
        {
            if (i_Args != null && i_Args.Length == 1 && i_Args[0] is Exception)
            {
                LogInfoEx(i_Message, (Exception)i_Args[0]);
                return;
            }

            // The message goes to LogServer as the preview with an empty body, and the arguments
            // format that preview.
            LogServer(LoggerSeverity.Information, i_Message, "", "", null, i_Args);
            Log(LoggerSeverity.Information, i_Message, false, i_Args);
        }

        public void LogWarning(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null)
        {
            LogServer(LoggerSeverity.Warning, i_Preview, i_Message, i_SubSystem, i_CustomValues);
            Log(LoggerSeverity.Warning, i_Preview, i_Message, i_SubSystem, i_CustomValues);
        }

        public void LogWarning(string i_Message, params object[] i_Args)
        {
            if (i_Args.Length == 1 && i_Args[0] is Exception)
            {
                LogWarningEx(i_Message, (Exception)i_Args[0]);
                return;
            }

            LogServer(LoggerSeverity.Warning, i_Message, "", "", null, i_Args);
            // Passes true for disable_mem, so the writer's last flag is false here; LogCritical
            // does the same.
            Log(LoggerSeverity.Warning, i_Message, true, i_Args);
        }

        /// <summary>
        /// Builds "(subsystem) preview: message (custom values)". Each custom value adds "key -
        /// value, " and the final character, a space, is removed, so {a:1} gives "a - 1,". Unlike
        /// the format overload, this one does not compare the severity with the writer's before
        /// writing.
        /// </summary>
        public void Log(LoggerSeverity i_Severity, string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues)
        {
            string customValues = "";

            if (i_CustomValues != null)
            {
                foreach (var kvp in i_CustomValues)
                {
                    customValues += String.Format("{0} - {1}, ", kvp.Key, kvp.Value);
                }

                // remove last , if needed
                if (!String.IsNullOrEmpty(customValues))
                {
                    customValues = customValues.Substring(0, customValues.Length - 1);
                }
            }

            if (String.IsNullOrEmpty(i_SubSystem))
            {
                try
                {
                    // StackFrame(2) skips this method and its direct caller, such as LogError, so
                    // the subsystem becomes the class that called that method. If this fails, the
                    // subsystem stays empty.
                    i_SubSystem = (new StackFrame(2)).GetMethod().DeclaringType.Name;
                }
                catch (Exception)
                {

                }
            }

            string message = String.Format("({0}) {1}: {2} ({3})", i_SubSystem, i_Preview, i_Message, customValues);
            m_Logger.Log(m_Title, message, i_Severity, i_Severity < LoggerSeverity.Warning);

        }

        public void LogCritical(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null)
        {
            LogServer(LoggerSeverity.Critical, i_Preview, i_Message, i_SubSystem, i_CustomValues);
            Log(LoggerSeverity.Critical, i_Preview, i_Message, i_SubSystem, i_CustomValues);
        }

        public void LogCritical(string i_Message, params object[] i_Args)
        {
            if (i_Args.Length == 1 && i_Args[0] is Exception)
            {
                LogCriticalEx(i_Message, (Exception)i_Args[0]);
                return;
            }

            LogServer(LoggerSeverity.Critical, i_Message, "", "", null, i_Args);
            Log(LoggerSeverity.Critical, i_Message, true, i_Args);
        }

        public void LogError(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null)
        {
            LogServer(LoggerSeverity.Error, i_Preview, i_Message, i_SubSystem, i_CustomValues);
            Log(LoggerSeverity.Error, i_Preview, i_Message, i_SubSystem, i_CustomValues);
        }

        public void LogError(string i_Message, params object[] i_Args)
        {
            if (i_Args.Length == 1 && i_Args[0] is Exception)
            {
                LogErrorEx(i_Message, (Exception)i_Args[0]);
                return;
            }

            LogServer(LoggerSeverity.Error, i_Message, "", "", null, i_Args);
            Log(LoggerSeverity.Error, i_Message, false, i_Args);
        }

        /// <summary>
        /// Calls only the local Log; LogServer would drop a verbose entry anyway.
        /// </summary>
        public void LogVerbose(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null)
        {
            Log(LoggerSeverity.Verbose, i_Preview, i_Message, i_SubSystem, i_CustomValues);
        }

        public void LogVerbose(string i_Message, params object[] i_Args)
        {
            if (i_Args.Length == 1 && i_Args[0] is Exception)
            {
                LogVerboseEx(i_Message, (Exception)i_Args[0]);
                return;
            }

            LogServer(LoggerSeverity.Verbose, i_Message, "", "", null, i_Args);
            Log(LoggerSeverity.Verbose, i_Message, false, i_Args);
        }

        /// <summary>
        /// Checks the writer's level before formatting, so String.Format is skipped when verbose is
        /// off. The formatted text then reaches LogVerbose with no arguments, so braces in it are
        /// not formatted again.
        /// </summary>
        public void LogVerboseFormat(string i_MessageForamt, params object[] i_Args)
        {
            if (!LogVerboseEnabled)
            {
                return;
            }

            string msg = string.Format(i_MessageForamt, i_Args);
            LogVerbose(msg);
        }

        public void LogVerboseFormatEx(Exception ex, string i_MessageForamt, params object[] i_Args)
        {
            if (!LogVerboseEnabled)
            {
                return;
            }

            string msg = string.Format(i_MessageForamt, i_Args);

            LogVerboseEx(msg, ex);
        }

        public void LogCriticalEx(string i_Message, Exception ex)
        {
            // The server receives the full ex.ToString() as the "Exception" custom value whatever
            // StackTraceEnabled is; only the local line honours that setting. A null exception
            // gives an empty value.
            LogServer(LoggerSeverity.Critical, i_Message, "", "", new CustomValues() { { "Exception", ex == null ? "" : ex.ToString() } });
            Log(LoggerSeverity.Critical, i_Message + ": ", false, ex);
        }

        public void LogErrorEx(string i_Message, Exception ex)
        {
            LogServer(LoggerSeverity.Error, i_Message, "", "", new CustomValues() { { "Exception", ex == null ? "" : ex.ToString() } });
            Log(LoggerSeverity.Error, i_Message + ": ", false, ex);
        }

        public void LogWarningEx(string i_Message, Exception ex)
        {
            LogServer(LoggerSeverity.Warning, i_Message, "", "", new CustomValues() { { "Exception", ex == null ? "" : ex.ToString() } });
            Log(LoggerSeverity.Warning, i_Message + ": ", false, ex);
        }

        public void LogInfoEx(string i_Message, Exception ex)
        {
            LogServer(LoggerSeverity.Information, i_Message, "", "", new CustomValues() { { "Exception", ex == null ? "" : ex.ToString() } });
            Log(LoggerSeverity.Information, i_Message + ": ", false, ex);
        }

        public void LogVerboseEx(string i_Message, Exception ex)
        {
            LogServer(LoggerSeverity.Verbose, i_Message, "", "", new CustomValues() { { "Exception", ex == null ? "" : ex.ToString() } });
            Log(LoggerSeverity.Verbose, i_Message + ": ", false, ex);
        }

        public void Flush()
        {
            m_Logger?.Flush();
        }

        /// <summary>
        /// Only Error and Critical reach the server logger. When arguments are given they format
        /// the preview, not the message. With an empty subsystem, StackFrame(2) names the caller of
        /// the public method that called LogServer.
        /// </summary>
        public void LogServer(LoggerSeverity i_Severity, string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null, params object[] i_Args)
        {
            var logger = ServerLogHelper.GetLogger();
            if (logger == null || !NetLoggingEnabled)
            {
                return;
            }

            if (i_Severity == LoggerSeverity.Warning || i_Severity == LoggerSeverity.Information || i_Severity == LoggerSeverity.Verbose)
            {
                return;
            }

            if (String.IsNullOrEmpty(i_SubSystem))
            {
                try
                {
                    i_SubSystem = (new StackFrame(2)).GetMethod().DeclaringType.Name;
                }
                catch (Exception)
                {

                }
            }

            string previewFormatted = i_Preview;
            if (i_Args != null && i_Args.Length > 0)
            {
                previewFormatted = String.Format(i_Preview, i_Args);
            }
            // Other severities have already returned above, so only these two cases remain.
            switch (i_Severity)
            {
                case LoggerSeverity.Critical:
                    logger.LogCritical(previewFormatted, i_Message, i_SubSystem, i_CustomValues);
                    break;
                case LoggerSeverity.Error:
                    logger.LogError(previewFormatted, i_Message, i_SubSystem, i_CustomValues);
                    break;
            }
        }

        public ILoggerMemoryStatProvider MemoryStatsProvider
        {
            get
            {
                if (m_Logger == null)
                {
                    return null;
                }
                return m_Logger.MemoryStatsProvider;
            }
            set
            {
                if (m_Logger == null)
                {
                    return;
                }
                m_Logger.MemoryStatsProvider = value;
            }

        }

        /// <summary>
        /// Reads the writer's level on every call, so a verbose override applied after construction
        /// is seen.
        /// </summary>
        public bool LogVerboseEnabled
        {
            get { return m_Logger.Severity >= LoggerSeverity.Verbose; }
        }

        /// <summary>
        /// The exception is expanded with ToLongString, which includes inner exceptions and Data.
        /// Because Log gets no arguments here, the combined text is not treated as a format string.
        /// </summary>
        public void HandleCatch(Exception i_Exception, string i_Message = "", bool i_SendToServer = false)
        {
            // Logged locally at Error; sent through LogServer only when asked.
            Log(LoggerSeverity.Error, i_Message + Environment.NewLine + ToLongString(i_Exception), false);
            if (i_SendToServer)
            {
                // The server gets the caller's message as the preview and the long exception text
                // as the body; the empty subsystem resolves to a caller class through the stack
                // frame.
                LogServer(LoggerSeverity.Error, i_Message, ToLongString(i_Exception), "");
            }
        }

        public void SendOldExceptionsFilesAsync()
        {
            m_LogItems.SendOldExceptions();
        }

        public void LogItemAsync(string i_ExceptionID, string i_Message, string i_SubSystem, int i_ScreenWidth, int i_ScreenHeight, string i_VersionId, string i_Extra, LoggerSeverity i_LoggerSeverity)
        {
            // Uses false for the in-game flag, an empty last game and an empty type id.
            LogItemAsync(i_ExceptionID, i_Message, i_SubSystem, i_ScreenWidth, i_ScreenHeight, i_VersionId, false, string.Empty, i_Extra, "", i_LoggerSeverity);
        }

        public void LogItemAsync(string i_ExceptionID, string i_Message, string i_SubSystem, int i_ScreenWidth, int i_ScreenHeight, string i_VersionId, bool i_IsInGame, string i_LastGame, string i_Extra, string i_TypeId, LoggerSeverity i_LoggerSeverity)
        {
            // The local line holds only the message; the full report with machine details goes to
            // m_LogItems.
            Log(i_LoggerSeverity, i_Message, false);
            m_LogItems.LogError(i_ExceptionID, i_Message, i_SubSystem, i_ScreenWidth, i_ScreenHeight, i_VersionId, i_IsInGame, i_LastGame, i_Extra, i_TypeId);
        }

        public void LogExceptionAsync(Exception i_Exception, string i_Message, string i_SubSystem, string i_VersionId, string i_ExtraInfo)
        {
            // Logged locally at Critical, and the item is recorded with a 0x0 resolution.
            Log(LoggerSeverity.Critical, ToLongString(i_Exception), false);
            m_LogItems.LogException(i_Exception, i_SubSystem, 0, 0, i_VersionId, false, string.Empty, i_ExtraInfo, "");
        }

        public void HandleClientUnhandledExceptionAsync(Exception i_Exception, int i_ScreenWidth, int i_ScreenHeight, string i_VersionId, bool i_InGame, string i_LastGame, string i_ExtraInfo)
        {
            Log(LoggerSeverity.Critical, "Unhandled Exception: " + ToLongString(i_Exception), false);
            // Reported under the fixed subsystem "Client_Unhandled".
            m_LogItems.LogException(i_Exception, "Client_Unhandled", i_ScreenWidth, i_ScreenHeight, i_VersionId, i_InGame, i_LastGame, i_ExtraInfo, "");
        }

        public void HandleClientHandledExceptionAsync(string i_Category, string i_Title, Exception i_Exception, int i_ScreenWidth, int i_ScreenHeight, string i_VersionId, bool i_InGame, string i_LastGame, string i_ExtraInfo)
        {
            Log(LoggerSeverity.Information, ToLongString(i_Exception), false);
            // Logged locally at Information, and the report's subsystem is "Client_" followed by
            // the category.
            m_LogItems.LogException(i_Exception, "Client_" + i_Category, i_ScreenWidth, i_ScreenHeight, i_VersionId, i_InGame, i_LastGame, i_ExtraInfo, "");
        }

        /// <summary>
        /// Calls to this method are compiled only when the calling code defines DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Assert(bool i_Condition)
        {
            Trace.Assert(i_Condition);
        }
    }
}
