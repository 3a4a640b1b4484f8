using IxneVia.Client.CommonUtils.Logging.log4net;

namespace IxneVia.Client.CommonUtils.Logging
{
    /// <summary>
    /// Holds the second log that receives only Critical and Error entries (Logger.LogServer). It
    /// is a separate file in the log folder, named with the "Server" prefix, sent with the logs.
    /// </summary>
    public static class ServerLogHelper
    {
        private static ServerLogger s_Logger;

        public static void InitLogger(string i_LogPath, string i_LogPrefix)
        {
            if (s_Logger != null)
            {
                return;
            }

            s_Logger = new ServerLogger(new Log4NetWritter(i_LogPath, i_LogPrefix, true, 10, false));
        }

        /// <summary>
        /// Null when never initialized or shut down.
        /// </summary>
        public static ServerLogger GetLogger()
        {
            return s_Logger;
        }

        public static void ShutDown()
        {
            var logger = s_Logger;
            s_Logger = null;
            logger?.Close();
        }
    }

    /// <summary>
    /// Writes the server entries straight to its writer (not back through LogServer).
    /// </summary>
    public class ServerLogger
    {
        private readonly IOutputLogger m_Writer;
        private readonly Logger m_Logger;

        public ServerLogger(IOutputLogger i_Writer)
        {
            m_Writer = i_Writer;
            m_Logger = new Logger(null, i_Writer, null, "Server");
        }

        public void LogCritical(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues)
        {
            Write(LoggerSeverity.Critical, i_Preview, i_Message, i_SubSystem, i_CustomValues);
        }

        public void LogError(string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues)
        {
            Write(LoggerSeverity.Error, i_Preview, i_Message, i_SubSystem, i_CustomValues);
        }

        private void Write(LoggerSeverity i_Severity, string i_Preview, string i_Message, string i_SubSystem, CustomValues i_CustomValues)
        {
            m_Logger.Log(i_Severity, i_Preview, i_Message, i_SubSystem, i_CustomValues);
        }

        public void Close()
        {
            m_Writer.Close();
        }
    }
}
