/*
 * Runs a sign-in flow in an embedded browser: Open sets the home page and restarts the browser at
 * the given URL. When a page finishes loading or reports a server error at a local loopback URL or
 * the browser's internal error page, the window fades out on the UI thread. Closing the window
 * queues the service's listener stop on the application dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using IxneVia.BL.Interfaces.Web;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Windows
{
	/// <summary>
	/// Interaction logic for WindowTwitterAuth.xaml
	/// </summary>
	public partial class WindowTwitterAuth : WindowWebAppBase
	{
		#region Fields

		#endregion
		#region C'Tor, D'Tor
		
		public WindowTwitterAuth()
		{
			InitializeComponent();
		}
		#endregion

		#region Public Methods
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Browser is read after base.OnApplyTemplate, so the subscriptions are made once the
			// template has been applied.
			Browser.BrowserChromium.ReachedError500 += BrowserChromium_ReachedError500;

			Closed += WindowTwitterAuth_Closed;
			Browser.BrowserChromium.FinishLoading += BrowserChromium_FinishLoading;

		}

		private void BrowserChromium_FinishLoading(object sender, NewLoadingEventArgs e)
		{
			if (e.Url.StartsWith("http://127.0.0.1") ||
				e.Url.StartsWith("https://127.0.0.1") ||
				e.Url.StartsWith("data:text/html,chromewebdata"))
			{
				// CheckAccess is true on the UI thread, where FadedHide runs directly; from any
				// other thread Invoke blocks the caller until the hide completes.
				if (this.CheckAccess())
				{
					FadedHide();
				}
				else
				{
					Dispatcher.Invoke(new Action(() => { FadedHide(); }));
				}
			}
		}

		private void WindowTwitterAuth_Closed(object sender, EventArgs e)
		{
			Application.Current.Dispatcher.BeginInvoke(new Action(LoginSession.Instance.TwitterService.StopListener_OMT));
		}

		private void BrowserChromium_ReachedError500(object sender, NewLoadingEventArgs e)
		{
			if (e.Url.StartsWith("http://127.0.0.1") ||
				e.Url.StartsWith("https://127.0.0.1") ||
				e.Url.StartsWith("chrome://chromewebdata/"))
			{
				if (this.CheckAccess())
				{
					FadedHide();
				}
				else
				{
					Dispatcher.Invoke(new Action(() => { FadedHide(); }));
				}
			}
		}

		public void Open(string i_Url, OWTCPListener i_Listener)
		{
			BrowserHomePage = i_Url;
			if (Browser != null)
			{
				Browser.RestartBrowser(i_Url);
			}
		}

		#endregion
	}
}
