using System;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.Core.Capture.Replays.Highlights
{
    /// <summary>
    /// The log of the replay highlights detection (configuration and game event handlers), kept
    /// under its own title.
    /// </summary>
    public sealed class HighlightsLogger
    {
        private static readonly Lazy<HighlightsLogger> s_Instance = new Lazy<HighlightsLogger>(() => new HighlightsLogger());
        private readonly ILogger _logger = LogHelper.GetLogger("Highlights");

        public static HighlightsLogger Instance => s_Instance.Value;

        private HighlightsLogger()
        {
        }

        public void Info(string message)
        {
            _logger.LogInfo(message);
        }

        public void InfoFormat(string format, params object[] args)
        {
            _logger.LogInfo(format, args);
        }

        public void Warn(string message)
        {
            _logger.LogWarning(message);
        }

        public void Warn(string message, Exception ex)
        {
            _logger.LogWarningEx(message, ex);
        }

        public void Error(string message, Exception ex)
        {
            _logger.LogErrorEx(message, ex);
        }
    }
}
