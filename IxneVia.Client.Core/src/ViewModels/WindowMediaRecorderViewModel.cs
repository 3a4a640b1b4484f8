using System;
using System.Windows;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.MediaRecorder;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// The capture widget's view model (WindowMediaRecorder): which capture it offers (a video or a
    /// screenshot), the state of the client's own recording, and its requests to the business
    /// layer's media manager. A change of the recording's state asks the widget to expand, so the
    /// user sees it.
    /// </summary>
    public class WindowMediaRecorderViewModel : BaseWindowViewModel
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        public static readonly DependencyProperty ShouldRecordWindowProperty =
            DependencyProperty.Register("ShouldRecordWindow", typeof(bool), typeof(WindowMediaRecorderViewModel), new PropertyMetadata(false));

        private eMediaPlayerMediaType m_WidgetMediaMode = eMediaPlayerMediaType.Video;
        private eRecordingState m_RecorderState = eRecordingState.Idle;
        private string m_DefaultLabelMessage;

        public WindowMediaRecorderViewModel()
            : base("WindowMediaRecorder")
        {
            ShouldRecordWindow = MediaManager.ShouldRecordIxneviaWindows;
            m_RecorderState = MediaManager.Recorder.IsRecording ? eRecordingState.Recording : eRecordingState.Idle;
        }

        /// <summary>
        /// Raised when the widget should expand to show a change.
        /// </summary>
        public event EventHandler ShouldExpand;

        /// <summary>
        /// Whether the widget itself shows in the captures.
        /// </summary>
        public bool ShouldRecordWindow
        {
            get { return (bool)GetValue(ShouldRecordWindowProperty); }
            set { SetValue(ShouldRecordWindowProperty, value); }
        }

        /// <summary>
        /// The capture the widget offers: a video (the record button) or a picture (the
        /// screenshot button).
        /// </summary>
        public eMediaPlayerMediaType WidgetMediaMode
        {
            get { return m_WidgetMediaMode; }
            set
            {
                if (m_WidgetMediaMode != value)
                {
                    m_WidgetMediaMode = value;
                    OnPropertyChanged(nameof(WidgetMediaMode));
                }
            }
        }

        /// <summary>
        /// The state of the client's own recording (the media manager's recorder).
        /// </summary>
        public eRecordingState RecorderState
        {
            get { return m_RecorderState; }
            private set
            {
                if (m_RecorderState != value)
                {
                    m_RecorderState = value;
                    OnPropertyChanged(nameof(RecorderState));
                    ShouldExpand?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Whether the widget is the client's own (and not shown for an app's capture).
        /// </summary>
        public bool IsControlByIxnevia { get; set; } = true;

        /// <summary>
        /// Whether the business layer has started: the application center's managers exist only
        /// after it.
        /// </summary>
        public bool IsBLInitialized
        {
            get { return AppCenter.Instance?.ExtensionManager != null; }
        }

        /// <summary>
        /// The message the widget's label shows when nothing else is shown.
        /// </summary>
        public string DefaultLabelMessage
        {
            get { return m_DefaultLabelMessage; }
            set
            {
                m_DefaultLabelMessage = value;
                OnPropertyChanged(nameof(DefaultLabelMessage));
            }
        }

        /// <summary>
        /// The record button: starts the client's recording, or stops the one in progress.
        /// </summary>
        public void RecordingTogglingRequested()
        {
            if (RecorderState == eRecordingState.Idle)
            {
                RecorderState = eRecordingState.StartingRecording;
            }

            LoginSession.Instance.MediaManager.ToggleVideoRecording((i_Succeeded, i_Result) =>
                Dispatcher.BeginInvoke(new Action(() => onRecordingToggled(i_Succeeded, i_Result))));
        }

        private void onRecordingToggled(bool i_Succeeded, object i_Result)
        {
            if (!i_Succeeded)
            {
                s_Logger.LogWarning("Toggling the video recording failed: {0}", i_Result);
            }

            RecorderState = MediaManager.Recorder.IsRecording ? eRecordingState.Recording : eRecordingState.Idle;
        }

        /// <summary>
        /// The screenshot button: takes a screenshot.
        /// </summary>
        public void CaptureScreenRequested()
        {
            LoginSession.Instance.MediaManager.ScreenshotCapturerObj.CaptureScreenShot(eScreenshotCaptureOrigin.Ixnevia, null, null, null, (i_Succeeded, i_Result) =>
            {
                if (!i_Succeeded)
                {
                    s_Logger.LogWarning("Taking a screenshot failed: {0}", i_Result);
                }
            });
        }

        /// <summary>
        /// The widget closes: the client's recording in progress stops.
        /// </summary>
        public void StopRecording()
        {
            if (MediaManager.Recorder.IsRecording)
            {
                RecordingTogglingRequested();
            }
        }
    }
}
