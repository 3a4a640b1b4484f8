/*
 * Trial timer window with no logic beyond removing itself from the taskbar and Alt+Tab, done in
 * its Loaded handler.
 */
using IxneVia.Client.Core.Managers;
using System.Windows;
using System.Windows.Controls;


namespace IxneVia.Client.Core.Windows
{
	/// <summary>
	/// Interaction logic for WindowTCTrialTimer.xaml
	/// </summary>
	public partial class WindowTCTrialTimer :WindowBase
	{
		public WindowTCTrialTimer()
        {
            InitializeComponent();
            Loaded += WindowTCTrialTimer_Loaded;
        }

        void WindowTCTrialTimer_Loaded(object sender, RoutedEventArgs e)
        {
            CommonWindowsManager.RemoveWindowFromTaskBarAndAltTab(this);
        }
	}
}
