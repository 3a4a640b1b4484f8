using System;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.Core.Capture.Replays;

namespace IxneVia.Client.Core.ODKv2
{
    /// <summary>An app's capture failed: the error and what more is known of it.</summary>
    public class CaptureErrorEventArgs : EventArgs
    {
        public string Reason { get; set; }
        public string AdditionalInfo { get; set; }
    }

    /// <summary>An app's capture stopped, by request (Success) or on an error (Reason).</summary>
    public class CaptureStoppedEventArgs : EventArgs
    {
        public bool Success { get; set; }
        public string Reason { get; set; }
        public string Metadata { get; set; }
    }

    public class CaptureWarningEventArgs : EventArgs
    {
        public string Warning { get; set; }
        public string Reason { get; set; }
    }

    /// <summary>A replay of a highlight was saved, with the game event that made it.</summary>
    public class ReplayHighlightEventArgs : EventArgs
    {
        public ReplayData ReplayData { get; set; }
        public object EventInfo { get; set; }
    }

    /// <summary>A stream's video went on in a new file.</summary>
    public class StreamingVideoSplitEventArgs : StreamingEventArgs
    {
    }
}
