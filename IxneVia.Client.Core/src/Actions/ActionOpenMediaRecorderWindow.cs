using System;
using System.Windows;
using System.Windows.Interactivity;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.Actions
{
    /// <summary>
    /// Opens the media recorder window in the given media mode: video shows the record button,
    /// image the screenshot button.
    /// </summary>
    public class ActionOpenMediaRecorderWindow : TriggerAction<UIElement>
    {
        public static readonly Type s_ThisType = typeof(ActionOpenMediaRecorderWindow);

        public static readonly DependencyProperty MediaRecorderMediaModeProperty =
            DependencyProperty.Register("MediaRecorderMediaMode", typeof(eMediaType), s_ThisType);

        public eMediaType MediaRecorderMediaMode
        {
            get { return (eMediaType)GetValue(MediaRecorderMediaModeProperty); }
            set { SetValue(MediaRecorderMediaModeProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            InvokeManual();
        }

        public void InvokeManual()
        {
            try
            {
                setRecorderMediaMode();
                WindowsManager.Instance.OpenWindow<WindowMediaRecorder>();
            }
            catch (Exception exception)
            {
                WindowErrorMsg.ShowUnexpectedError(null, exception, GetType().Name);
            }
        }

        /// <summary>
        /// The recorder's view model holds the mode the recorder and the media player show.
        /// </summary>
        protected void setRecorderMediaMode()
        {
            WindowMediaRecorder windowRecorder = WindowsManager.Instance.GetWindowInstance<WindowMediaRecorder>();
            windowRecorder.ViewModel.WidgetMediaMode = MediaRecorderMediaMode == eMediaType.Video
                ? eMediaPlayerMediaType.Video
                : eMediaPlayerMediaType.Picture;
        }
    }
}
