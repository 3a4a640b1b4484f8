using System.Windows;

namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// Base of the web-app windows: a window around a browser that starts at BrowserHomePage;
    /// GotoHomepage navigates the browser there again (navigateBrowser, implemented where the
    /// window's browser is).
    /// </summary>
    public partial class WindowWebAppBase : WindowBase
    {
        public static readonly DependencyProperty BrowserHomePageProperty =
            DependencyProperty.Register("BrowserHomePage", typeof(string), typeof(WindowWebAppBase));

        public string BrowserHomePage
        {
            get { return (string)GetValue(BrowserHomePageProperty); }
            set { SetValue(BrowserHomePageProperty, value); }
        }

        /// <summary>
        /// Whether the window is shown as a pop-up (it closes when it loses the focus).
        /// </summary>
        protected bool _IsPopup;

        /// <summary>
        /// Navigates the window's browser to BrowserHomePage.
        /// </summary>
        public void GotoHomepage()
        {
            if (!string.IsNullOrEmpty(BrowserHomePage))
            {
                navigateBrowser(BrowserHomePage);
            }
        }

        partial void navigateBrowser(string i_Url);
    }
}
