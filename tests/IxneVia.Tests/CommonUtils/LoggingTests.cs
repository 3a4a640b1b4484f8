using System;
using System.IO;
using System.Linq;
using IxneVia.Client.CommonUtils.Logging;
using Xunit;

namespace IxneVia.Tests.CommonUtils
{
    public class LoggingTests
    {
        private static string ReadShared(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void AfterInitWhatALoggerLogsLandsInTheLogFileAndErrorsInTheServerLog()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ixnevia-log-" + Guid.NewGuid().ToString("N"));
            var early = new Logger(folder, null, null, "Early");
            LogHelper.InitLogger(folder, "Client", null, true);
            ILogger logger = LogHelper.GetLogger("Job");
            early.LogWarning("made before the writer");

            logger.LogInfo("started {0}", 42);
            logger.LogErrorEx("failed", new InvalidOperationException("boom"));
            logger.LogVerbose("not shown at the default level");
            Exception deep;
            try { throw new InvalidOperationException("deep"); }
            catch (Exception ex) { deep = ex; }
            LogHelper.GetLogger(enableNetLogging: false, enableStackTrace: false).LogErrorEx("quiet failure", deep);
            logger.Flush();

            string text = ReadShared(LogHelper.LogFileLocation);
            Assert.Contains("Job - started 42", text);
            Assert.Contains("Early - made before the writer", text);
            Assert.Contains("boom", text);
            Assert.DoesNotContain("not shown", text);
            Assert.Contains("quiet failure: : System.InvalidOperationException: deep", text);
            Assert.DoesNotContain(nameof(AfterInitWhatALoggerLogsLandsInTheLogFileAndErrorsInTheServerLog), text);

            string serverLog = Directory.GetFiles(LogHelper.LogPath, "ServerClient*").Single();
            string server = ReadShared(serverLog);
            Assert.Contains("failed", server);
            Assert.DoesNotContain("started", server);
            Assert.DoesNotContain("quiet failure", server);
        }

        [Fact]
        public void SeverityThresholdAndArgumentFormsOfTheLogger()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ixnevia-log-" + Guid.NewGuid().ToString("N"));
            var writer = new LogWritter(folder, "Plain", false);
            var logger = new Logger(folder, writer, null, "T");

            // A message with braces and a lone exception argument is not formatted.
            logger.LogWarning("odd {text}", new Exception("inner"));
            logger.Log(LoggerSeverity.Warning, "Connect", "timeout", "Net", new CustomValues { { "port", "80" } });
            writer.Severity = LoggerSeverity.Error;
            logger.LogInfo("dropped");
            Assert.False(logger.LogVerboseEnabled);
            writer.SetVerboseOverride();
            Assert.True(logger.LogVerboseEnabled);
            Assert.Throws<FormatException>(() => logger.LogInfo("{1}", "only one"));
            logger.Dispose();

            string text = ReadShared(writer.getLogFilename());
            Assert.Contains("odd {text}: : System.Exception: inner", text);
            Assert.Contains("(Net) Connect: timeout (port - 80,)", text);
            Assert.DoesNotContain("dropped", text);
        }

        [Fact]
        public void ExceptionReportsAreStoredAndReadBackByField()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ixnevia-log-" + Guid.NewGuid().ToString("N"));
            var logger = new Logger(folder, null, null, "T");
            Exception thrown;
            try { throw new InvalidOperationException("bad state"); }
            catch (Exception ex) { thrown = ex; }

            logger.LogExceptionAsync(thrown, "m", "Sub", "1.0", "extra");

            string item = File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "LogItems")).Single());
            Assert.Equal("* bad state", LogItem.getMessage(item));
            Assert.Equal("", LogItem.getTypeId(item));
        }
    }
}
