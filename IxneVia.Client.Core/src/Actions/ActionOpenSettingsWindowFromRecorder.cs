/*
 * Opens the settings window on its video tab from the media recorder. First it clears the stored
 * flag that prompts for configuring the recording audio device and starts saving settings without
 * waiting. Then it clears the recorder view model's default label message. A missing recorder view
 * model throws before the settings window opens, and the catch shows the error.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.Core.Locales;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.Core.Actions
{
    public class ActionOpenSettingsWindowFromRecorder : TriggerAction<UIElement>
	{
        protected override void Invoke(object parameter)
		{
            InvokeManual();
		}

        public void InvokeManual()
        {

            try
            {
                ActionOpenSettingsWindow openSettingsAction = new ActionOpenSettingsWindow();
                openSettingsAction.SettingsPageHeader = ResourcesSettings.Settings_TabHeader_Video;

                SettingsBL.StaticGeneral.ShouldConfigureVideoRecordingAudioDevice.Value = false;
                SettingsBL.StaticGeneral.SaveAsync();

                WindowMediaRecorder windowRecorder = WindowsManager.Instance.GetWindowInstance<WindowMediaRecorder>();

                WindowMediaRecorderViewModel vmRecorder = windowRecorder.DataContext as WindowMediaRecorderViewModel;
                vmRecorder.DefaultLabelMessage = null;

                openSettingsAction.InvokeManual();
            }
            catch (Exception exception)
            {
                WindowErrorMsg.ShowUnexpectedError(null, exception, "ActionOpenSettingsWindowFromRecorder");
            }

        }
	}
}
