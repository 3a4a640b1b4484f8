using System;
using IxneVia.Client.BL.MMORPGAdapters;

namespace IxneVia.Client.Core.Windows
{
	/// <summary>
	/// Interaction logic for WindowMMORPGFreeGames.xaml
	/// </summary>
	public partial class WindowMMORPGFreeGames : WindowWebAppBase
	{
		#region Fields

		static readonly Type s_thisType = typeof(WindowMMORPGFreeGames);
		#endregion
		#region C'Tor, D'Tor

		public WindowMMORPGFreeGames()
		{
			InitializeComponent();
			getURLFromServer();
		}
		#endregion
		private void getURLFromServer()
		{
			//get the latest url from the server all in another thread.
			new Action(() =>
			{
				string freeGameURL = MMORPGService.GetFreeGameURL();
				//our thread - browser
				Dispatcher.Invoke(new Action(() =>
				{
					BrowserHomePage = freeGameURL;
					GotoHomepage();
				}));
			}
			).BeginInvoke(null, null);
				
		}

	}
}
