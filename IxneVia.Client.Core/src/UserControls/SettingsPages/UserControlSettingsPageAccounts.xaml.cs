/*
 * Code-behind for the accounts settings page; it only loads its XAML-defined content and has no
 * handlers or logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.UserControls.SettingsPages
{
	/// <summary>
	/// Interaction logic for UserControlSettingsPageAccounts.xaml
	/// </summary>
	public partial class UserControlSettingsPageAccounts : UserControl
	{
		public UserControlSettingsPageAccounts()
		{
			InitializeComponent();
		}
	}
}
