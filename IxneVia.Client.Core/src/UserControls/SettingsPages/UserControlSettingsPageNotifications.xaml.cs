/*
 * Code-behind for the notifications settings page; it only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace IxneVia.Client.Core.UserControls.SettingsPages
{
	public partial class UserControlSettingsPageNotifications : UserControl
	{
		public UserControlSettingsPageNotifications()
		{
			InitializeComponent();
		}
	}
}
