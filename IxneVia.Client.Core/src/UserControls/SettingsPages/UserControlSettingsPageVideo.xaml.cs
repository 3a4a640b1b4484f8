/*
 * Code-behind for a video settings page. Each time the page becomes visible, it asks the window's
 * view model to fetch capture data. Two browse buttons open a folder picker that starts from the
 * stored video or picture captures folder and writes the folder the user chooses back into that
 * setting. A custom frame-rate text box is kept between 10 and 60. While the user types, that
 * clamp waits for a second digit; when the box loses focus, any number is clamped. Focusing the
 * box sets the selected frame-rate setting to -1.
 */
using System.Windows;
using System.Windows.Controls;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.UserControls.SettingsPages
{
    /// <summary>
    /// Interaction logic for UserControlSettingsPageVideo.xaml
    /// </summary>
    public partial class UserControlSettingsPageVideo
    {

        public UserControlSettingsPageVideo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only the change to visible triggers the fetch. The DataContext must be a
        /// WindowSettingsViewModel, or the cast yields null and the call throws.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!UIHelper.IsInDesignTime && (bool)e.NewValue)
            {
                ((DataContext as WindowSettingsViewModel)).FetchCaptureData();
            }
        }

        private void BrowseVideos_Click(object sender, RoutedEventArgs e)
        {
            if (!UIHelper.IsInDesignTime)
            {
                var l_CurrentLocationPickerWindow = WindowsManager.Instance.OpenWindow<WindowFolderPicker>();
                ((WindowFolderPickerViewModel)l_CurrentLocationPickerWindow.DataContext).ButtonOKCallback = v => { SettingsBL.StaticGeneral.Folders_VideoCapturesFolder.Value = v; };

                // The OK callback is attached before Initialize, so a chosen folder replaces the
                // same setting the picker started from.
                l_CurrentLocationPickerWindow.Initialize(SettingsBL.StaticGeneral.Folders_VideoCapturesFolder, true);
            }
        }

        private void BrowsePictures_Click(object sender, RoutedEventArgs e)
        {
            if (!UIHelper.IsInDesignTime)
            {
                var l_CurrentLocationPickerWindow = WindowsManager.Instance.OpenWindow<WindowFolderPicker>();
                ((WindowFolderPickerViewModel)l_CurrentLocationPickerWindow.DataContext).ButtonOKCallback = v => { SettingsBL.StaticGeneral.Folders_ScreenCapturesFolder.Value = v; };

                l_CurrentLocationPickerWindow.Initialize(SettingsBL.StaticGeneral.Folders_ScreenCapturesFolder, true);
            }
        }


        private void TextBoxInputCustomFPS_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!UIHelper.IsInDesignTime && (bool)e.NewValue)
            {
                // Focusing the custom box stores -1 as the selected frame rate, a value outside
                // the 10 to 60 range that the box itself accepts.
                SettingsBL.StaticGeneral.VideoSettingsPage_SelectedVideoFrameRate.Value = -1;
            }
        }

        private void TextBoxInputCustomFPS_TextChanged(object sender, TextChangedEventArgs e)
        {
            coerceTextBoxInputCustomFPS(true);
        }

        private void TextBoxInputCustomFPS_LostFocus(object sender, RoutedEventArgs e)
        {
            coerceTextBoxInputCustomFPS();
        }

        /// <summary>
        /// Text that does not parse as an int, such as empty text or letters, is left untouched.
        /// Writing the clamped text raises TextChanged again, but that second pass sees an in-range
        /// value and writes identical text, so the loop stops.
        /// </summary>
        private void coerceTextBoxInputCustomFPS(bool shouldWaitForTwoNumbers = false)
        {
            int val;
            if (int.TryParse(this.TextBoxInputCustomFPS.Text, out val))
            {
                // While typing, a single digit 0 to 9 is left alone, so entering 3 then 0 gives 30
                // instead of the 3 being forced up to 10.
                if (shouldWaitForTwoNumbers && val >= 0 && val <= 9)
                    return;

                var oldCaretIndex = this.TextBoxInputCustomFPS.CaretIndex;
                // Worked examples: 75 becomes 60, 5 becomes 10 once focus is lost, and -4 becomes
                // 10.
                val = System.Math.Max(System.Math.Min(val, 60), 10);
                this.TextBoxInputCustomFPS.Text = val.ToString();

                if (this.TextBoxInputCustomFPS.IsFocused)
                {
                    // Writing Text can move the caret, so the old position is put back while the
                    // user is still in the box.
                    this.TextBoxInputCustomFPS.CaretIndex = System.Math.Max(oldCaretIndex, 0);
                }
            }
        }
    }
}
