/*
 * Defines the recording states, and a read-only provider of recorder status with events for
 * initialization, capture failure, saved media and property changes.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.EventArgs;
using System;
using System.ComponentModel;

namespace IxneVia.Client.Core.MediaRecorder
{
    /// <summary>
    /// Idle is the zero default; the members run from Idle through Standby and StartingRecording to
    /// Recording.
    /// </summary>
    public enum eRecordingState
    {
        Idle,
        Standby,
        StartingRecording,
        Recording,
    }

    public interface IMediaRecorderStateProvider
    {
        event EventHandler BLInitialized;
        event EventHandler<RecorderFailureEventArgs> MediaCaptureFailed;
        event EventHandler<MediaSavedEventArgs> MediaSaved;
        event PropertyChangedEventHandler PropertyChanged;

        eRecordingState RecorderState { get; }
        TimeSpan RecordingTimeSpan { get; }
        bool IsBLInitialized { get; }
        bool IsRecorderEngaged { get; }
        bool IsMediaRecorderWindowShown { get; }
        bool ShouldRecordRecorderWindows { get; }
    }
}
