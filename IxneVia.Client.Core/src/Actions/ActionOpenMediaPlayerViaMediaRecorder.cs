using System;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.Actions
{
    /// <summary>
    /// Opens the media player for the captured media of the given mode, through the media
    /// recorder: the mode is set on the recorder first.
    /// </summary>
    public class ActionOpenMediaPlayerViaMediaRecorder : ActionOpenMediaRecorderWindow
    {
        protected override void Invoke(object parameter)
        {
            InvokeManual();
        }

        public new void InvokeManual()
        {
            try
            {
                setRecorderMediaMode();
                WindowsManager.Instance.OpenWindow<WindowMediaPlayer>();
            }
            catch (Exception exception)
            {
                WindowErrorMsg.ShowUnexpectedError(null, exception, GetType().Name);
            }
        }
    }
}
