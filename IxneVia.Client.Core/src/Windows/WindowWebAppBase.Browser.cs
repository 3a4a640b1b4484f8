using IxneVia.Client.Core.UserControls;

namespace IxneVia.Client.Core.Windows
{
    public partial class WindowWebAppBase
    {
        public WindowWebAppBase()
        {
            Browser = new UserControlBrowserWithPreloader();
            Content = Browser;
            Loaded += (sender, e) => GotoHomepage();
        }

        /// <summary>
        /// The window's browser, its whole content; it opens BrowserHomePage when the window is
        /// loaded.
        /// </summary>
        public UserControlBrowserWithPreloader Browser { get; private set; }

        partial void navigateBrowser(string i_Url)
        {
            Browser.BrowserChromium.NavigateTo(i_Url);
        }
    }
}
