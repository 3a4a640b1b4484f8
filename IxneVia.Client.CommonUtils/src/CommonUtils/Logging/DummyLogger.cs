using System;

namespace IxneVia.Client.CommonUtils.Logging
{
    /// <summary>
    /// Silent logger handed out at design time, or when a Logger cannot be created.
    /// </summary>
    public class DummyLogger : ILogger
    {
        public string Path => null;
        public bool SendingLogsInProgress { get; set; }
        public eLogAttachmentOptions LogAttachmentOptions { get; set; }
        public ILoggerMemoryStatProvider MemoryStatsProvider { get; set; }
        public bool LogVerboseEnabled => false;

        public void Dispose() { }
        public void Log(LoggerSeverity i_Severity, string i_Message, bool disable_mem, params object[] i_Args) { }
        public void Log(LoggerSeverity i_Severity, string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues) { }
        public void LogServer(LoggerSeverity i_Severity, string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null, params object[] i_Args) { }
        public void LogInfo(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null) { }
        public void LogInfo(string i_Message, params object[] i_Args) { }
        public void LogWarning(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null) { }
        public void LogWarning(string i_Message, params object[] i_Args) { }
        public void LogCritical(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null) { }
        public void LogCritical(string i_Message, params object[] i_Args) { }
        public void LogError(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null) { }
        public void LogError(string i_Message, params object[] i_Args) { }
        public void LogVerbose(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null) { }
        public void LogVerbose(string i_Message, params object[] i_Args) { }
        public void LogVerboseFormat(string i_MessageForamt, params object[] i_Args) { }
        public void LogVerboseFormatEx(Exception ex, string i_MessageForamt, params object[] i_Args) { }
        public void LogCriticalEx(string i_Message, Exception ex) { }
        public void LogErrorEx(string i_Message, Exception ex) { }
        public void LogWarningEx(string i_Message, Exception ex) { }
        public void LogInfoEx(string i_Message, Exception ex) { }
        public void LogVerboseEx(string i_Message, Exception ex) { }
        public void Flush() { }
        public void HandleCatch(Exception i_Exception, string i_Message = "", bool i_SendToServer = false) { }
        public void SendOldExceptionsFilesAsync() { }
        public void LogItemAsync(string i_ExceptionID, string i_Message, string i_SubSystem, int i_ScreenWidth, int i_ScreenHeight, string i_VersionId, string i_Extra, LoggerSeverity i_LoggerSeverity) { }
        public void LogItemAsync(string i_ExceptionID, string i_Message, string i_SubSystem, int i_ScreenWidth, int i_ScreenHeight, string i_VersionId, bool i_IsInGame, string i_LastGame, string i_Extra, string i_TypeId, LoggerSeverity i_LoggerSeverity) { }
        public void LogExceptionAsync(Exception i_Exception, string i_Message, string i_SubSystem, string i_VersionId, string i_ExtraInfo) { }
        public void HandleClientUnhandledExceptionAsync(Exception i_Exception, int i_ScreenWidth, int i_ScreenHeight, string i_VersionId, bool i_InGame, string i_LastGame, string i_ExtraInfo) { }
        public void HandleClientHandledExceptionAsync(string i_Category, string i_Title, Exception i_Exception, int i_ScreenWidth, int i_ScreenHeight, string i_VersionId, bool i_InGame, string i_LastGame, string i_ExtraInfo) { }
    }
}
