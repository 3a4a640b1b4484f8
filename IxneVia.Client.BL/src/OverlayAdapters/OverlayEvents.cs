/*
 * Defines the event arguments for streaming. A shared base carries the stream id, stream type,
 * metadata JSON and a WGC capture flag. Subclasses add stop details, error text, image-source
 * changes and desktop state, all as settable properties with no checks.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.Services;
using System;

namespace IxneVia.Client.BL.OverlayAdapters
{
    #region Streaming

    public class StreamingEventArgs : EventArgs
    {
        public int StreamId { get; set; }

        public eStreamType StreamType { get; set; }

        public string MetadataJson { get; set; }

        public bool IsWgcCapture { get; set; }
    }

    public class StreamingStopedEventArgs : StreamingEventArgs
    {
        public ulong VideoDuration { get; set; }
        public string Reason { get; set; }
        public bool ReasonDisconnected { get; set; }
        public string FileName { get; set; }
        public int ProcessId { get; set; }
        public string VideoInfoJson { get; set; }
    }

    public class StreamingErrorEventArgs : StreamingEventArgs
    {
        public string ErrorMessage { get; set; }
        public string SubErrorMessage { get; set; }

        public int ProcessId { get; set; }
    }

    public class StreamingSourceImageChangedEventArgs : StreamingEventArgs
    {
        /// <summary>
        /// Both the new and the previous source are carried, so a handler sees the whole transition
        /// in one event.
        /// </summary>
        public eStreamImageSourceType NewSource { get; set; }
        public eStreamImageSourceType OldSource { get; set; }
    }

    public class StreamingStateChangedEventArgs : StreamingEventArgs
    {
        public bool StreamingDesktop { get; set; }
    }

    #endregion Streaming
}
