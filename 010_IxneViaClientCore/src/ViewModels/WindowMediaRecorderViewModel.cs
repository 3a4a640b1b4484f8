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
    /// screenshot), the state of the recording it started, and its requests to the business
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
        /// The state of the recording the widget started.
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
        /// Whether the recording in progress was started from the widget (and not by an app).
        /// </summary>
        public bool IsControlByIxnevia { get; private set; }

        /// <summary>
        /// Whether the business layer has started: the application center exists only after it.
        /// </summary>
        public bool IsBLInitialized
        {
            get { return AppCenter.Instance != null; }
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
        /// The record button: starts a recording, or stops the one in progress.
        /// </summary>
        public void RecordingTogglingRequested()
        {
            bool isStarting = RecorderState == eRecordingState.Idle || RecorderState == eRecordingState.Standby;
            if (isStarting)
            {
                IsControlByIxnevia = true;
                RecorderState = eRecordingState.StartingRecording;
            }

            LoginSession.Instance.MediaManager.ToggleVideoRecording((i_Succeeded, i_Result) =>
                Dispatcher.BeginInvoke(new Action(() => onRecordingToggled(isStarting, i_Succeeded, i_Result))));
        }

        private void onRecordingToggled(bool i_WasStarting, bool i_Succeeded, object i_Result)
        {
            if (!i_Succeeded)
            {
                s_Logger.LogWarning("Toggling the video recording failed: {0}", i_Result);
            }

            bool isRecording = i_WasStarting == i_Succeeded;
            RecorderState = isRecording ? eRecordingState.Recording : eRecordingState.Idle;
            if (!isRecording)
            {
                IsControlByIxnevia = false;
            }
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
        /// The widget closes: a recording it started stops.
        /// </summary>
        public void StopRecording()
        {
            if (IsControlByIxnevia && (RecorderState == eRecordingState.Recording || RecorderState == eRecordingState.StartingRecording))
            {
                RecordingTogglingRequested();
            }
        }
    }
}
