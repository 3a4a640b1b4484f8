/*
 * Hosts a browser-based web app window picked by a window ID. The constructor stores the ID, looks
 * up its configuration, takes a view model from the shared view-model manager, initializes it and
 * makes it the DataContext. It then hooks deactivation, which can close the window when it acts as
 * a pop-up. For two specific IDs it either swaps the home page for a login-service URL or
 * schedules a single delayed reload.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL;
using IxneVia.Client.Core.Data;
using IxneVia.Client.Core.ViewModels;
using Ixnevia.Cef.Browser.Views.Controls.WPF;
using System;
using System.Windows;
using System.Windows.Threading;

namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// Interaction logic for WindowWebAppGeneric.xaml
    /// </summary>
    public partial class WindowWebAppGeneric : WindowWebAppBase
    {
        public WindowWebAppGeneric()
        {
            this.InitializeComponent();
        }

        public WindowWebAppGeneric(string i_WindowID) : this()
        {
            WindowID = i_WindowID;
            // WindowID must be set first, because both the configuration lookup and the view-model
            // lookup key on it.
            WindowConfiguration = GetWindowConfigurationByWindowID(WindowID);
                        WindowWebAppGenericViewModel generic_vm = ApplicationDataManager.Instance.ApplicationModel.ViewModelsManager.WebAppGenericVM(WindowID);
            // The view model gets the ID and configuration before it becomes the DataContext, so
            // bindings see initialized properties.
            generic_vm.InitializeViewModelProperties(WindowID, WindowConfiguration);
            DataContext = generic_vm;

            this.Deactivated += WindowWebAppGeneric_Deactivated;
            updateURLIfNeeded();
            if (i_WindowID == eLegacyWindowID.scxIxneviaTips.ToString())
            {
                var refreshTimer = new DispatcherTimer();
                refreshTimer.Interval = TimeSpan.FromSeconds(0.5);
                // The Tick handler runs once: if the browser isn't ready after 0.5 s, the reload
                // is skipped and not retried.
                refreshTimer.Tick += (x, y) =>
                {
                    if (Browser != null && Browser.BrowserChromium != null)
                    {
                        (Browser.BrowserChromium as WpfBrowserView).WebBrowser.Reload(false);
                    }
                    // Stop sits outside the null check so the timer halts even when no reload
                    // happened.
                    refreshTimer.Stop();
                };
                refreshTimer.Start();
            }
        }

        private void WindowWebAppGeneric_Deactivated(object sender, EventArgs e)
        {
            // Closes only while acting as a pop-up, still visible, and showing a loaded page. An
            // empty CurrentUrl, or a URL containing "faceit-ixnevia-assets", keeps the window
            // open.
            if (_IsPopup && Visibility != Visibility.Collapsed && Browser != null && Browser.BrowserChromium != null && !String.IsNullOrEmpty((Browser.BrowserChromium as WpfBrowserView).CurrentUrl) && !(Browser.BrowserChromium as WpfBrowserView).CurrentUrl.Contains("faceit-ixnevia-assets"))
            {
                Close();
            }
        }

        private void updateURLIfNeeded()
        {
            // Only the scxAMS window replaces its home page, then navigates to it straight away.
            if (WindowID == eLegacyWindowID.scxAMS.ToString())
            {
                BrowserHomePage = LoginSession.Instance.NewLoginService.GetUpdateProfileUrl();
                GotoHomepage();
            }
        }
    }
}
