/*
 * Hosts an embedded Chromium browser for social-network sign-in and sign-out. The window closes
 * itself when the browser reaches a page that ends a Facebook or VK flow, or a page under the
 * site's own OAuth prefix. OnApplyTemplate wires up the browser's begin-loading and finish-loading
 * events and its external-link callback. Open stores the start address and restarts the browser on
 * it if the browser exists. Focus moves into the browser on load and each time the window becomes
 * visible, so key presses reach it. Every close is queued on the Dispatcher rather than run inside
 * the browser event.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Data;
using IxneVia.Client.Core.ViewModels;
using Ixnevia.Cef.Browser.Views;
using IxneVia.Client.Core.UserControls;
using Ixnevia.Cef.Browser.Views.Controls.WPF;

namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// Interaction logic for WindowSocialNetworkAuth.xaml
    /// </summary>
    public partial class WindowSocialNetworkAuth : WindowWebAppBase
    {
        private static readonly System.Type s_thisType = typeof (WindowSocialNetworkAuth);
        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        public delegate void CloseAutorizationRequestListener();


        public WindowSocialNetworkAuth()
        {
            InitializeComponent();
            IsVisibleChanged += WindowFacebookAuth_IsVisibleChanged;
            Loaded += WindowFacebookAuth_Loaded;
        }

        /// <summary>
        /// Sets the window ID first, because CleanBrowserVM uses it to supply the data context. The
        /// parameterless constructor has already built the XAML and hooked up the focus handlers.
        /// </summary>
        public WindowSocialNetworkAuth(string i_WindowID) : this()
        {
            WindowID = i_WindowID;
            DataContext = ApplicationDataManager.Instance.ApplicationModel.ViewModelsManager.CleanBrowserVM(WindowID);
        }

        private void WindowFacebookAuth_Loaded(object sender, RoutedEventArgs e)
        {
            Browser.BrowserChromium.Focus();
            Keyboard.Focus(Browser.BrowserChromium);
        }

        private void WindowFacebookAuth_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true && Browser != null && Browser.BrowserChromium != null) // gained visibility
            {
                // setting focus on the webb browser so the keys would be registered 
                Browser.BrowserChromium.Focus();
                Keyboard.Focus(Browser.BrowserChromium);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Browser.Browser.WebBrowser.FinishLoading += Browser_FinishLoading;
            Browser.Browser.WebBrowser.BeginLoading += Browser_BeginLoading;
            Browser.OpenExternalLink += this.Browser_OpenExternalLink;
        }

        private void Browser_BeginLoading(object sender, NewLoadingEventArgs args)
        {
            // When a load begins on a URL containing the logout marker, script submits the page's
            // logout form. A handler is then added that queues CloseWindow on the Dispatcher once
            // a later load finishes.
            if (args.Url.Contains("#FacebookLogout") == true)
            {
                var browser = Browser.Browser.WebBrowser;
                browser.ExecuteJavaScript("document.getElementById(\"logout_form\").submit();", "");
                browser.FinishLoading += (x, y) => { Dispatcher.BeginInvoke(new Action(CloseWindow)); };
            }
        }

        private void Browser_FinishLoading(object sender, NewLoadingEventArgs args)
        {
            // Only main-frame loads are checked, so sub-frames that finish loading do not run the
            // URL checks.
            if (args.IsMainFrame == true)
            {
                this.BrowserChromium_OnDocumentReady(sender, args);
            }
        }

        private void BrowserChromium_OnDocumentReady(object sender, NewLoadingEventArgs args)
        {
            // Matches Facebook's login success and failure pages over both http and https, with
            // and without www, plus the exact home-page address. Any match closes the window.
            if (args.Url.StartsWith("http://facebook.com/connect/login_success.html") ||
                args.Url.StartsWith("http://www.facebook.com/connect/login_success.html") ||
                args.Url.StartsWith("http://facebook.com/connect/login_failure.html") ||
                args.Url.StartsWith("http://www.facebook.com/connect/login_failure.html") ||
                args.Url.StartsWith("https://facebook.com/connect/login_success.html") ||
                args.Url.StartsWith("https://www.facebook.com/connect/login_success.html") ||
                args.Url.StartsWith("https://facebook.com/connect/login_failure.html") ||
                args.Url.StartsWith("https://www.facebook.com/connect/login_failure.html") ||
                args.Url == "https://www.facebook.com/")
            {
                // BeginInvoke queues the close to run later on the window's dispatcher thread,
                // after this handler has returned.
                Dispatcher.BeginInvoke(new Action(CloseWindow));
            }

            // The VK blank pages, the successful authorize result and the VK logout page also end
            // the flow. Each check is a separate if, so one URL is tested against all of them.
            if (args.Url.StartsWith("http://api.vk.com/blank.html") ||
                args.Url.Contains("oauth.vk.com/oauth/authorize?&_hash=0&success=1") ||
                args.Url.StartsWith("http://api.vkontakte.ru/blank.html") ||
                args.Url.StartsWith("https://login.vk.com/?act=logout"))
            {
                Dispatcher.BeginInvoke(new Action(CloseWindow));
            }

            if (args.Url.StartsWith("http://www.ixnevia.com/OAuth/"))
            {
                Dispatcher.BeginInvoke(new Action(CloseWindow));
            }
        }

        private void AfterVkontakteLogout(object sender, NewLoadingEventArgs url)
        {
            if (url.Url.Contains("http://vk.com/login?act") || url.Url.Contains("http://vk.com/login.php?act=slogin"))
            {
                ((WpfBrowserView)Browser.BrowserChromium).WebBrowser.FinishLoading -= this.AfterVkontakteLogout;
                Dispatcher.BeginInvoke(new Action(() => { CloseWindow(); }));
            }
        }
        
        private bool Browser_OpenExternalLink(string i_Url)
        {
            // The result is true only for Facebook's not-me pages, after the embedded browser has
            // itself been navigated to that URL. Every other URL returns false.
            var blockIt = false;

            if (i_Url.StartsWith("http://www.facebook.com/notme.php") ||
                i_Url.StartsWith("http://facebook.com/notme.php") || 
                i_Url.StartsWith("https://facebook.com/notme.php") ||
                i_Url.StartsWith("https://www.facebook.com/notme.php"))
            {
                // this was originally blocked and opened in the default browser, however this seems to fix facebook's not me anymore problem
                ((WpfBrowserView)Browser.BrowserChromium).WebBrowser.Navigate(i_Url);
                blockIt = true;
            }

            return blockIt;
        }

        public void Open(string i_Url)
        {
            s_Logger.LogInfo("Opening social network auth window with url: " + i_Url);
            // BrowserHomePage is set in every case, but the restart happens only when Browser is
            // already non-null.
            BrowserHomePage = i_Url;
            if (Browser != null)
            {
                Browser.RestartBrowser(i_Url);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
        }
    }
}
