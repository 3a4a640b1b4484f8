/*
 * Code-behind for the sound settings page. It refreshes sound data from the settings view model
 * whenever the page becomes visible and plays a test sound on the selected device.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Properties;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.UserControls.SettingsPages
{
	public partial class UserControlSettingsPageSound : UserControl
	{
		readonly Random m_Random = new Random();
		public UserControlSettingsPageSound()
		{
			InitializeComponent();
		}
	
		 #region UIEvents

		 private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (!UIHelper.IsInDesignTime && (bool)e.NewValue)
			{
				((WindowSettingsViewModel)DataContext).FetchSoundData();
			}
		}
		
		private void PlayButton_Click(object sender, RoutedEventArgs e)
		{
			// NextDouble returns a value below 1, so each of the two clips is picked about half
			// the time.
			var soundBytes = m_Random.NextDouble() > 0.5 ? IxneVia.Client.Core.Properties.Resources.SoundCheck_PewPew : IxneVia.Client.Core.Properties.Resources.SoundCheck_Wolf;
 			// The slider value is divided by 100, so 75 becomes a volume of 0.75; the device key
 			// comes from the combo box's selected item.
 			AppCenter.Instance.SoundManager.PlaySoundBytesFromNewThread(
 				soundBytes, 
				(float)VolumeSlider.Value / 100,
                ((PlaybackAudioDeviceViewModel)DeviceComboBox.SelectionBoxItem).Key as string,
 				SoundManager.AudioFormat.Mp3);
		}

		 #endregion
	}
}
