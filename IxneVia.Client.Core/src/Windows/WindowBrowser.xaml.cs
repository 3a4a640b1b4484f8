using System.Windows.Input;
using Ixnevia.Cef.Browser.Views;
using IxneVia.Client.Core.Data;
using IxneVia.Client.Core.ViewModels.Browser;
using Xilium.CefGlue;

namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// The client's browser window: an address box, the bookmarks bar and one browser tab, with
    /// the bookmark dialogs of its view model (ViewModelsManager.BrowserVM) and the page's error
    /// state shown over the page. It starts at the HomePageURL resource.
    /// </summary>
    public partial class WindowBrowser : WindowBase
    {
        public WindowBrowser()
        {
            InitializeComponent();
            DataContext = ApplicationDataManager.Instance.ApplicationModel.ViewModelsManager.BrowserVM;

            Tab = new BrowserTabViewModel(browser);
            browser.StartUrl = TryFindResource("HomePageURL") as string ?? "about:blank";
            browser.WebBrowser.AddressChanged += browser_AddressChanged;
            browser.WebBrowser.BeginLoading += browser_BeginLoading;
            browser.WebBrowser.FailedLoading += browser_FailedLoading;
        }

        /// <summary>
        /// The window's tab, which the bookmarks bar opens bookmarks in.
        /// </summary>
        public BrowserTabViewModel Tab { get; }

        private void browser_AddressChanged(object sender, AddressChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new System.Action(() => addressTextBox.Text = e.Address));
        }

        private void browser_BeginLoading(object sender, NewLoadingEventArgs e)
        {
            if (e.IsMainFrame)
            {
                Dispatcher.BeginInvoke(new System.Action(() => errorState.Content = null));
            }
        }

        /// <summary>
        /// A page that fails to load shows the error page of its kind; a load the user or the page
        /// broke off (aborted) shows none.
        /// </summary>
        private void browser_FailedLoading(object sender, NewLoadingEventArgs e)
        {
            if (e.IsMainFrame && (CefErrorCode)e.ErrorCode != CefErrorCode.Aborted)
            {
                var state = new BrowserTabErrorStateViewModel((CefErrorCode)e.ErrorCode, e.Url);
                Dispatcher.BeginInvoke(new System.Action(() => errorState.Content = state));
            }
        }

        private void addressTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && !string.IsNullOrWhiteSpace(addressTextBox.Text))
            {
                Tab.NavigateByAddressText(addressTextBox.Text, true);
            }
        }

        protected override void CleanUp()
        {
            browser.WebBrowser.AddressChanged -= browser_AddressChanged;
            browser.WebBrowser.BeginLoading -= browser_BeginLoading;
            browser.WebBrowser.FailedLoading -= browser_FailedLoading;
            browser.Dispose();
            base.CleanUp();
        }
    }
}
