using System;

namespace IxneVia.Client.CommonUtils.Logging
{
    /// <summary>
    /// What callers log through. Logger is the writer-backed implementation, DummyLogger the silent
    /// one.
    /// </summary>
    public interface ILogger : IDisposable
    {
        string Path { get; }
        bool SendingLogsInProgress { get; set; }
        eLogAttachmentOptions LogAttachmentOptions { get; set; }
        ILoggerMemoryStatProvider MemoryStatsProvider { get; set; }
        bool LogVerboseEnabled { get; }

        void Log(LoggerSeverity i_Severity, string i_Message, bool disable_mem, params object[] i_Args);
        void Log(LoggerSeverity i_Severity, string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues);
        void LogServer(LoggerSeverity i_Severity, string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null, params object[] i_Args);

        void LogInfo(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null);
        void LogInfo(string i_Message, params object[] i_Args);
        void LogWarning(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null);
        void LogWarning(string i_Message, params object[] i_Args);
        void LogCritical(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null);
        void LogCritical(string i_Message, params object[] i_Args);
        void LogError(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null);
        void LogError(string i_Message, params object[] i_Args);
        void LogVerbose(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues = null);
        void LogVerbose(string i_Message, params object[] i_Args);
        void LogVerboseFormat(string i_MessageForamt, params object[] i_Args);
        void LogVerboseFormatEx(Exception ex, string i_MessageForamt, params object[] i_Args);

        void LogCriticalEx(string i_Message, Exception ex);
        void LogErrorEx(string i_Message, Exception ex);
        void LogWarningEx(string i_Message, Exception ex);
        void LogInfoEx(string i_Message, Exception ex);
        void LogVerboseEx(string i_Message, Exception ex);

        void Flush();
        void HandleCatch(Exception i_Exception, string i_Message = "", bool i_SendToServer = false);
        void SendOldExceptionsFilesAsync();
        void LogItemAsync(string i_ExceptionID, string i_Message, string i_SubSystem, int i_ScreenWidth, int i_ScreenHeight, string i_VersionId, string i_Extra, LoggerSeverity i_LoggerSeverity);
        void LogItemAsync(string i_ExceptionID, string i_Message, string i_SubSystem, int i_ScreenWidth, int i_ScreenHeight, string i_VersionId, bool i_IsInGame, string i_LastGame, string i_Extra, string i_TypeId, LoggerSeverity i_LoggerSeverity);
        void LogExceptionAsync(Exception i_Exception, string i_Message, string i_SubSystem, string i_VersionId, string i_ExtraInfo);
        void HandleClientUnhandledExceptionAsync(Exception i_Exception, int i_ScreenWidth, int i_ScreenHeight, string i_VersionId, bool i_InGame, string i_LastGame, string i_ExtraInfo);
        void HandleClientHandledExceptionAsync(string i_Category, string i_Title, Exception i_Exception, int i_ScreenWidth, int i_ScreenHeight, string i_VersionId, bool i_InGame, string i_LastGame, string i_ExtraInfo);
    }
}
