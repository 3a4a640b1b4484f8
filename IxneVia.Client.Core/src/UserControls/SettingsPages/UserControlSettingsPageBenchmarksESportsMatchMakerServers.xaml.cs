/*
 * Settings page code-behind whose two handlers turn the FPS monitor setting on when the user
 * clicks into the FPS hotkey box or uses the corner selector.
 */
using System.Windows.Controls;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.Core.UserControls.SettingsPages
{
    /// <summary>
    /// Interaction logic for UserControlSettingsPageBenchmarks.xaml
    /// </summary>
    public partial class UserControlSettingsPageBenchmarks : UserControl
    {
        public UserControlSettingsPageBenchmarks()
        {
            InitializeComponent();
        }

        private void TextboxFPSHotkey_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Runs on the tunneling preview event, so the setting changes before the text box
            // handles the click.
            SettingsBL.StaticGeneral.BenchmarksSettingsPage_IsFPSMonitorEnabled.Value = true;
        }

        private void ControlFPSMonitorCornerSelector_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SettingsBL.StaticGeneral.BenchmarksSettingsPage_IsFPSMonitorEnabled.Value = true;
        }
    }
}
