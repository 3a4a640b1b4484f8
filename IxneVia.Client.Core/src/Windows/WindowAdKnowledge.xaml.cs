/*
 * Hosts a web page whose home URL comes from the view model and reacts to page loads. Once the
 * window is loaded it listens for the browser's finished-load event. On the UI thread it then
 * either resets the user ID and reloads the home page, or refreshes the offers count, depending on
 * the current URL.
 */
using System;
using System.Windows;
using IxneVia.BL.Interfaces.Web;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Windows
{
	/// <summary>
	/// Interaction logic for WindowAdKnowledge.xaml
	/// </summary>
	public partial class WindowAdKnowledge : WindowWebAppBase
	{
		#region Fields

		static readonly Type s_thisType = typeof(WindowAdKnowledge);
		private WindowAdKnowledgeViewModel VM => DataContext as WindowAdKnowledgeViewModel;
		#endregion
		#region C'Tor, D'Tor

		public WindowAdKnowledge()
		{
			InitializeComponent();
			BrowserHomePage = VM.GetBrowserHomePageUrl();
			Loaded += WindowAdKnowledge_Loaded;
		}

		private void WindowAdKnowledge_Loaded(object sender, RoutedEventArgs e)
		{
			//- wait for page to load
			Browser.BrowserChromiumAlias.FinishLoading += BrowserChromiumAlias_FinishLoading;
		}

		private void BrowserChromiumAlias_FinishLoading(object sender, NewLoadingEventArgs url)
		{
			// Marshals onto the window's dispatcher because the load event can arrive off the UI
			// thread; BeginInvoke queues the work without blocking the browser's callback.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				string sURL = Browser.BrowserChromiumAlias.CurrentUrl;
				if (sURL == "https://billing.cynoza.com/SurveyOffers/SurveyOffersFrmV2.asp")
				{
					VM.SetUserID(39049041);
					// The home page is read again after SetUserID so that GotoHomepage uses the
					// view model's current value rather than the one read in the constructor.
					BrowserHomePage = VM.GetBrowserHomePageUrl();
					GotoHomepage();
				}
				else if (sURL.Contains("superrewards-offers.com/super/offers"))
				{
					VM.GetAvailableOffersCountAsync();
				}
			}));

		}
		#endregion
	}



}
