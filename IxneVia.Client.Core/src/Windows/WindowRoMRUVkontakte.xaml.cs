
/*
 * Web-app window whose browser home page is set to a fixed external address right after the XAML
 * components are initialized.
 */
namespace IxneVia.Client.Core.Windows
{
	/// <summary>
	/// Interaction logic for WindowRoMRUVkontakte.xaml
	/// </summary>
	public partial class WindowRoMRUVkontakte : WindowWebAppBase
	{
		#region C'Tor, D'Tor

		public WindowRoMRUVkontakte()
		{
			InitializeComponent();
			BrowserHomePage = "http://www.vkontakte.ru/rmonline";
		}

		#endregion

	}
}
