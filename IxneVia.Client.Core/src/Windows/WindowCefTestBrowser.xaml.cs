/*
 * Hosts a Chromium browser control (through CefGlue) in a WPF window, with an address bar, back,
 * forward, stop and reload buttons, Ctrl+wheel zoom, a credentials overlay and a devtools view.
 * InitalizeCef loads and starts the CEF runtime once per process, guarded by a static flag. The
 * window implements IBrowserTab and IBrowserWindow as a single tab that is its own window. Setters
 * that other threads may call go through Dispatcher.Invoke. Devtools and background pages open
 * further instances of this same window class.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Ixnevia.Cef;
using IxneVia.BL.Interfaces.Web;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Utils;
using CEFBrowserView;
using IxneVia.Client.Core.Commands;
using IxneVia.Client.Core.Controls;
using IxneVia.Client.Core.UserControls;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Web;
using Xilium.CefGlue;
using CEFBrowserProcess;

namespace IxneVia.Client.Core.Windows
{
	/// <summary>
	/// Interaction logic for WindowCefTestBrowser.xaml
	/// </summary>
	public partial class WindowCefTestBrowser : WindowBase, IBrowserTab, IBrowserWindow
	{
		/// <summary>
		/// Static, so it is shared by every instance of this window in the process; it is set only
		/// after every initialization step succeeds, and from then on InitalizeCef returns
		/// immediately.
		/// </summary>
		private static bool s_CefInitialized;
		/// <summary>
		/// Created on the first devtools click and reused on later clicks; unchecking the devtools
		/// button closes it.
		/// </summary>
		private WindowCefTestBrowser m_DevToolsWindow;

		/// <summary>
		/// View model that only names the window and sets its close sequence to a plain Close.
		/// </summary>
		private class WindowCefTestBrowserViewModel : BaseWindowViewModel
		{
			public WindowCefTestBrowserViewModel() : base("WindowCefTest")
			{
				CloseWindowSequence = eCloseWindowSequence.Close;
			}
		}

		/// <summary>
		/// Zoom level that builds up over Ctrl+wheel steps and is sent to the host after each step;
		/// it starts at 0.
		/// </summary>
		private double m_ZoomLevel;

		/// <summary>
		/// Set by ShowCredentialsBox and run by the OK handler with the typed username and
		/// password.
		/// </summary>
		private Action<string, string> m_onCredentialsOkAction;

		private Action m_onCredentialsCancelAction;

		/// <summary>
		/// Request context handler that returns one cookie manager, created with no storage path
		/// and held for the handler's lifetime, so every browser in a context built from it uses
		/// the same cookies.
		/// </summary>
		private class OWCefRequestContextHandler : CefRequestContextHandler
		{
			private CefCookieManager m_cm = CefCookieManager.Create(null, false);

			protected override CefCookieManager GetCookieManager()
			{
				return m_cm;
			}
		}

		/// <summary>
		/// Created on this instance's first OpenBackgroundPage call, then shared by every window
		/// that later calls on this instance open.
		/// </summary>
		private CefRequestContextHandler m_RequestContextHandler;
		private CefRequestContext m_RequestContext;
		private Bitmap m_Favicon;

		public WindowCefTestBrowser()
		{
			InitializeComponent();
			DataContext = new WindowCefTestBrowserViewModel();
		}

		private void InitalizeCef()
		{
			if (s_CefInitialized)
			{
				return;
			}

			// Loading the runtime must come before any other CefRuntime call.
			CefRuntime.Load();
			var mainArgs = new CefMainArgs(new string[0]);
			var app = new IxneviaCefApp(false, null);

			// In the browser process ExecuteProcess returns -1; any other value is treated as a
			// failure and throws before settings are built.
			var exitCode = CefRuntime.ExecuteProcess(mainArgs, app, IntPtr.Zero);
			if (exitCode != -1)
			{
				throw new Exception("CEF process failed to start. Exit code: " + exitCode);
			}

			// Specify CEF global settings here.
            var browserProcessPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), CEFBrowserView.CefInit.k_BrowserProcess);
			// Subprocesses run from the executable next to the entry assembly, and CEF runs its
			// own message loop thread. The log name carries the process id, so instances running
			// at the same time write to separate logs.
			var settings = new CefSettings
			{
                BrowserSubprocessPath = browserProcessPath,
                SingleProcess = false,
				MultiThreadedMessageLoop = true,
				LogSeverity = CefLogSeverity.Info,
				LogFile = "cef_testbrowser_" + Process.GetCurrentProcess().Id + ".log",
			    RemoteDebuggingPort = 8088
			};

			// On failure the error is shown, then rethrown as a generic exception, and
			// s_CefInitialized stays false.
			try
            {
                CefRuntime.Initialize(mainArgs, settings, app, IntPtr.Zero);
            }
            catch (Xilium.CefGlue.CefRuntimeException ex)
            {
                MessageBox.Show(ex.ToString(), "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                throw new Exception("Failed to initalize CEF. Error code: 4");
            }
            
			// Requests to the "ixnevia" scheme on every domain go to this factory; it is
			// registered after Initialize so the runtime already exists.
			CefRuntime.RegisterSchemeHandlerFactory("ixnevia", null,
				new IxneviaSchemeHandlerFactory());

			CefRuntime.AddWebPluginDirectory(@"C:\Program Files (x86)\Google\Chrome\Application\33.0.1750.146\PepperFlash");
			CefRuntime.AddWebPluginDirectory(@"C:\Users\devuser\Downloads\CEF\xilium-xilium.cefglue-15f113bad917\CefGlue.Samples.WpfOsr\Resources\HTML\app-twitch\plugins");
			
			s_CefInitialized = true;
		}

		/// <summary>
		/// Disposes the browser control before the base cleanup runs.
		/// </summary>
		protected override void CleanUp()
		{
			browser.Dispose();
			base.CleanUp();
		}

		private void addressTextBox_KeyDown_1(object sender, KeyEventArgs e)
		{
			// Only Enter navigates, and the text box content is passed as typed.
			if (e.Key == Key.Return)
			{
				browser.NavigateTo(addressTextBox.Text);
			}
		}

        private void captureBtn_Click(object sender, RoutedEventArgs e)
        {
        }


		private void devtoolsBtn_Unchecked(object sender, RoutedEventArgs e)
		{
			if (m_DevToolsWindow != null)
			{
				m_DevToolsWindow.FadedClose();
			}
		}

		/// <summary>
		/// On the first click a second instance of this window is created and its browser field is
		/// replaced by a new control flagged as devtools, so a devtools click inside that window
		/// returns at the first check. This window's CEF host then renders devtools windowless into
		/// the new window's handle. Later clicks only show and activate it again.
		/// </summary>
		private void DevtoolsBtn_OnClick(object i_Sender, RoutedEventArgs i_E)
		{
			if (browser.IsDevTools)
			{
				return;
			}

			if (m_DevToolsWindow == null)
			{
				m_DevToolsWindow = WindowsManager.Instance.GetWindowInstance<WindowCefTestBrowser>(true);

				var devToolsUserControl = new UserControlBrowserWithPreloader();
			    m_DevToolsWindow.browser = devToolsUserControl.BrowserChromium;
                var devToolsBrowser = (ControlBrowserView)devToolsUserControl.Browser; 
			    devToolsBrowser.SetParentWindow(m_DevToolsWindow);
                devToolsBrowser.IsDevTools = true;
			    devToolsBrowser.CreateClient();

                CefWindowInfo wi = CefWindowInfo.Create();
                wi.SetAsWindowless(new WindowInteropHelper(m_DevToolsWindow).Handle, false);
                devToolsBrowser.WindowInfo = wi;

                browser.Host.ShowDevTools(wi, devToolsBrowser.Client, new CefBrowserSettings(), new CefPoint());
			}

			CommonWindowsManager.ShowAndActivateWindow(m_DevToolsWindow, false, true);
		}

        private void testBtn_Click(object sender, RoutedEventArgs e)
        {
           
        }

		/// <summary>
		/// Only acts while Ctrl is held. One notch (Delta 120) gives a step of 1, halved while the
		/// level is below 1 in size: from 0 the steps go 0.5, 1.0, 2.0, 3.0, and back down 2.0,
		/// 1.0, 0.5, 0.
		/// </summary>
		private void browser_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
			{
				var host = browser.Host;
				double delta = e.Delta / 120;
				if (Math.Abs(m_ZoomLevel) < 1)
				{
					delta /= 2;
				}
				m_ZoomLevel += delta;
				host.SetZoomLevel(m_ZoomLevel);
			}
		}

		private void navBack_Click(object sender, RoutedEventArgs e)
		{
			browser.GoBack();
		}

		private void navFwd_Click(object sender, RoutedEventArgs e)
		{
            browser.GoForward();
		}

		private void btnStop_Click(object sender, RoutedEventArgs e)
		{
            browser.StopLoad();
		}

		private void btnReload_Click(object sender, RoutedEventArgs e)
		{
            browser.Reload();
		}

		/// <summary>
		/// OK and Cancel both run their stored callback if one is set, then hide the overlay and
		/// re-enable the browser.
		/// </summary>
		private void crdentialsOk_Click(object sender, RoutedEventArgs e)
		{
			if (m_onCredentialsOkAction != null)
			{
				m_onCredentialsOkAction(credentials_username.Text, credentials_password.Password);
			}

			credentialsContainer.Visibility = Visibility.Collapsed;
			browser.IsEnabled = true;
		}

		private void crdentialsCancel_Click(object sender, RoutedEventArgs e)
		{
			if (m_onCredentialsCancelAction != null)
			{
				m_onCredentialsCancelAction();
			}

			credentialsContainer.Visibility = Visibility.Collapsed;
			browser.IsEnabled = true;
		}

		/// <summary>
		/// Replaces any earlier callback pair, clears both fields and disables the browser so input
		/// goes to the overlay.
		/// </summary>
		internal void ShowCredentialsBox(Action<string, string> onOk, Action onCancel)
		{
			m_onCredentialsOkAction = onOk;
			m_onCredentialsCancelAction = onCancel;

			credentials_username.Text = "";
			credentials_password.Password = "";
			browser.IsEnabled = false;

			credentialsContainer.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Runs synchronously on the UI thread. Each call opens a new window instance whose browser
		/// uses the request context shared by this instance, and so its cookie manager.
		/// </summary>
		public void OpenBackgroundPage(string url)
		{
			Dispatcher.Invoke(new Action<string>((startUrl) =>
			{
				if (m_RequestContext == null)
				{
					m_RequestContextHandler = new OWCefRequestContextHandler();
					m_RequestContext = CefRequestContext.CreateContext(m_RequestContextHandler);
				}

				// This local shadows the field: browser.browser is the control of the newly
				// created window.
				var browser = WindowsManager.Instance.GetWindowInstance<WindowCefTestBrowser>(true);
				browser.browser.SetRequestContext(m_RequestContext);
				browser.browser.StartUrl = startUrl;

				CommonWindowsManager.ShowAndActivateWindow(browser, false, true);
			}), url);
		}


		#region IBrowserWindow impl

		IBrowserView IBrowserTab.Browser
		{
			get { return browser; }
		}

		IBrowserWindow IBrowserTab.ParentWindow
		{
			get { return this; }
		}

		public IBrowserTab ActiveBrowserTab
		{
			get { return this; }
		}

		/// <summary>
		/// Both overloads ignore any URL and return this window; no tab is added.
		/// </summary>
		public IBrowserTab AddTab(string i_Url)
		{
			return this;
		}

		public IBrowserTab AddTab()
		{
			return this;
		}

		/// <summary>
		/// Dispatcher.Invoke blocks until the title is set on the UI thread, so CEF threads can
		/// call this.
		/// </summary>
		public void SetTabTitle(string i_Title)
		{
			Dispatcher.Invoke(new Action<string>((title) =>
			{
				Title = title;
			}), i_Title);
		}

		public bool IsLoading
		{
			get;
			set;
		}

		/// <summary>
		/// The setter stores the bitmap, then on the UI thread converts it to a frozen image
		/// source; null clears the icon.
		/// </summary>
		public Bitmap Favicon
		{
			get
			{
				return m_Favicon;
			}
			set
			{
				m_Favicon = value;
				Dispatcher.Invoke(new Action<Bitmap>((icon) =>
				{
					if (icon != null)
					{
						favicon.Source = GeneralUtils.ConvertBitmapToImageSourceAndFreeze(icon);
					}
					else
					{
						favicon.Source = null;
					}
				}), m_Favicon);
			}
		}

		public CommandBrowserNavigateRelative RelativeNavigationCommand
		{
			get { return null; }
		}

		/// <summary>
		/// A null or empty message hides the status text.
		/// </summary>
		public void SetStatusMessage(string i_StatusMessage)
		{
			Dispatcher.Invoke(new Action(() =>
			{
				status.Text = i_StatusMessage;
				status.Visibility = string.IsNullOrEmpty(i_StatusMessage) ? Visibility.Collapsed : Visibility.Visible;
			}));
		}

		/// <summary>
		/// The getter reads the text box directly, so it must run on the UI thread, while the
		/// setter marshals through the dispatcher.
		/// </summary>
		public string Url
		{
			get
			{
				return addressTextBox.Text;
			}
			set
			{
				Dispatcher.Invoke(new Action<string>((url) =>
				{
					addressTextBox.Text = url;
				}), value);
			}
		}

        public bool SaveLocalHistory { get; set; }

        /// <summary>
        /// Both Close paths and CloseTab close the whole window; CloseTab ignores its argument.
        /// </summary>
        void IBrowserWindow.Close()
		{
			base.Close();
		}

        void IBrowserTab.Close()
		{
			base.Close();
		}

        public void CloseTab(IBrowserTab tab)
        {
            this.Close();
        }

		Dispatcher IBrowserTab.Dispatcher
		{
			get { return Dispatcher; }
		}

		Dispatcher IBrowserWindow.Dispatcher
		{
			get { return Dispatcher; }
		}

		double IBrowserWindow.Top
		{
			get { return base.Top; }
			set { base.Top = value; }
		}

		double IBrowserWindow.Left
		{
			get { return base.Left; }
			set { base.Left = value; }
		}

		#endregion
	}
}
