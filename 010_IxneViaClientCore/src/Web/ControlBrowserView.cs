using System;
using System.Windows;
using Ixnevia.Cef.Browser.Views;
using Xilium.CefGlue;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// The program's WPF browser control. Its views use IxneviaCefClient, so the program's
    /// request, permission and resource rules apply to them; a popup opens in a window of its
    /// own holding another browser control, unless the PopupHandler deals with its link.
    /// </summary>
    public partial class ControlBrowserView : CEFBrowserView.BrowserView
    {
        private const double kPopupWidth = 1024;
        private const double kPopupHeight = 768;

        /// <summary>
        /// Asked with the address before a page opens a link in a new window; when it returns
        /// true the link has been dealt with and no window opens.
        /// </summary>
        internal Func<string, bool> PopupHandler { get; set; }

        protected override IWebBrowser CreatePopupWindow(string url, CefPopupFeatures popupFeatures)
        {
            if (PopupHandler?.Invoke(url) == true)
            {
                return null;
            }

            var popup = new ControlBrowserView { StartUrl = url };
            var window = new Window
            {
                Title = url,
                Content = popup,
                Width = kPopupWidth,
                Height = kPopupHeight,
                Owner = Window.GetWindow(this)
            };
            window.Show();
            return popup.WebBrowser;
        }
    }
}
