/*
 * Holds one process-wide output writer and hands out loggers that write through it. InitLogger
 * picks the writer once: it tries the log4net writer, falls back to the plain file writer if that
 * path throws, and starts the server logger for either when asked. GetLogger copies the writer,
 * path and extra info that exist at that moment into each new Logger. A Logger made before
 * InitLogger therefore holds a dummy writer, because Logger replaces a null writer with one at
 * construction. A second InitLogger call changes nothing and only logs an error naming the calling
 * class.
 */
using System;
using System.Diagnostics;
using IxneVia.Client.CommonUtils.Logging.log4net;

namespace IxneVia.Client.CommonUtils.Logging
{
	public static class LogHelper
	{
		/// <summary>
		/// Starts as the configured logs folder and is replaced by the path passed to InitLogger;
		/// both GetLogger overloads hand it to each new Logger.
		/// </summary>
		private static string s_LogPath = HelperCommonConfiguration.LogsFolder;
		private static IOutputLogger s_LogWriter;
		private static string s_LogFullpath;
		private static IAdditionalInfo s_AdditionalInfo;

		public static IAdditionalInfo AdditionalInfo => s_AdditionalInfo;

		public static bool LoggerReady => s_LogWriter != null;

		/// <summary>
		/// The shared writer once InitLogger has run; loggers made before that write through it.
		/// </summary>
		internal static IOutputLogger Writer => s_LogWriter;

		public static string LogFileLocation
		{
			get { return s_LogFullpath; }
		}

		public static void InitLogger(string i_LogPath, string i_LogPrefix, IAdditionalInfo i_AdditionalInfo, bool i_SendErrorsToServer)
		{
			// Only the first call takes effect. StackFrame(1) is the method that called
			// InitLogger, and its class name goes into the error.
			if (s_LogWriter != null)
			{
				var loggerTitle = new StackFrame(1).GetMethod().DeclaringType.Name;
				GetLogger().LogError("Logger already initialized, but another initialization requested by {0}", loggerTitle);
				return;
			}

			s_LogPath = i_LogPath;
			try
			{
				InitLoggerLog4Net(i_LogPath, i_LogPrefix, i_SendErrorsToServer);
			}
			catch (Exception)
			{
				// Any exception from the log4net path falls back here, including one thrown by
				// ServerLogHelper.InitLogger, which is then called again when server sending is
				// on.
				InitDefaultLogger(i_LogPath, i_LogPrefix, i_SendErrorsToServer);
			}

			// Only GetLogger(string) passes this to loggers; the parameterless GetLogger passes
			// null, so its loggers get the dummy info.
			s_AdditionalInfo = i_AdditionalInfo;

			// Runs last so the verbose switch applies to whichever writer was chosen above.
			ApplyCommandLineVerboseOverride();
		}

		private static void InitLoggerLog4Net(string i_LogPath, string i_LogPrefix, bool i_SendErrorsToServer)
		{
			if (i_SendErrorsToServer)
			{
				ServerLogHelper.InitLogger(i_LogPath, "Server" + i_LogPrefix);
			}
			var log4NetWritter = new Log4NetWritter(i_LogPath, i_LogPrefix, true, 10, false);
			s_LogWriter = log4NetWritter;
			s_LogFullpath = log4NetWritter.FullLogPath;
		}

		private static void InitDefaultLogger(string i_LogPath, string i_LogPrefix, bool i_SendErrorsToServer)
		{
			if (i_SendErrorsToServer)
			{
				ServerLogHelper.InitLogger(i_LogPath, "Server" + i_LogPrefix);
			}
			var logWriter = new LogWritter(i_LogPath, i_LogPrefix, false);
			s_LogWriter = logWriter;
			s_LogFullpath = logWriter.getLogFilename();
		}

		/// <summary>
		/// Uses the title as given and passes the shared additional info; unlike the parameterless
		/// overload, it does not catch constructor exceptions.
		/// </summary>
		public static ILogger GetLogger(string i_Title)
		{
			return new Logger(s_LogPath, s_LogWriter, s_AdditionalInfo, i_Title);
		}

	    public static bool LogVerboseEnabled
	    {
	        get
	        {
	            // Reads the field once so the null check and the severity read use the same
	            // writer; before InitLogger it returns false.
	            var logger = s_LogWriter;
	            if (logger == null)
	            {
	                return false;
	            }

	            return logger.Severity >= LoggerSeverity.Verbose;
	        }
	    }


		/// <summary>
		/// enableNetLogging: false keeps this logger's errors off the server logger.
		/// includeRepository: false writes under the root logger, without the caller's class as title.
		/// enableStackTrace: false logs exceptions as type and message, without the stack trace.
		/// </summary>
		public static ILogger GetLogger(bool i_IsInDesignTime = false, bool enableNetLogging = true, bool includeRepository = true, bool enableStackTrace = true)
		{
			try
			{
				// StackFrame(1) is the caller of GetLogger, so the title becomes that caller's
				// class name; with includeRepository false the title is null.
				string loggerTitle = includeRepository ? new StackFrame(1).GetMethod().DeclaringType.Name : null;
				ILogger result;
				if (!i_IsInDesignTime)
				{
					try
					{
                        result = new Logger(s_LogPath, s_LogWriter, null, loggerTitle) { NetLoggingEnabled = enableNetLogging, StackTraceEnabled = enableStackTrace };
					}
					catch (Exception)
					{
						result = new DummyLogger();
					}
				}
				else
					result = new DummyLogger();
				return result;
			}
			catch
			{
				// Any failure, including reading the stack frame, yields a DummyLogger instead of
				// an exception.
				return new DummyLogger();
			}
		}

		public static string LogPath
		{
			get { return s_LogPath; }
		}

		public static string LogFullPath
		{
			get { return s_LogFullpath; }
		}

		public static void SendOldExceptionsFilesAsync()
		{
		}

		/// <summary>
		/// Shuts down only the server logger; the shared writer is left open.
		/// </summary>
		public static void ShutDown()
		{
			ServerLogHelper.ShutDown();
		}

		public static string SanitizeLogMessage(string message)
		{
			return LogSanitizer.SanitizeLogMessage(message);
		}

		/// <summary>
		/// Scans the process arguments, whose first entry is the program path, for --verbose-log or
		/// -verbose-log in any letter case. The first match switches the active writer to verbose
		/// and ends the scan, and any exception is swallowed so setup goes on.
		/// </summary>
		private static void ApplyCommandLineVerboseOverride()
		{
			try
			{
				var args = Environment.GetCommandLineArgs();
				foreach (var arg in args)
				{
					if (string.Equals(arg, "--verbose-log", StringComparison.OrdinalIgnoreCase)
						|| string.Equals(arg, "-verbose-log", StringComparison.OrdinalIgnoreCase))
					{
                        var log4Net = s_LogWriter as Log4NetWritter;
						if (log4Net != null)
						{
							log4Net.SetVerboseOverride();
						}
						else
						{
							var log = s_LogWriter as LogWritter;
							if (log != null)
							{
								log.SetVerboseOverride();
							}
						}

						return;
					}
				}
			}
			catch
			{
				// ignore
			}
		}
	}
}
