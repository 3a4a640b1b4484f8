using System.Windows;
using Ixnevia.Cef.Browser.Views;
using Xilium.CefGlue;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// The program's WPF browser control. Its views use IxneviaCefClient, so the program's
    /// request, permission and resource rules apply to them; a popup opens in a window of its
    /// own holding another browser control.
    /// </summary>
    public partial class ControlBrowserView : CEFBrowserView.BrowserView
    {
        private const double kPopupWidth = 1024;
        private const double kPopupHeight = 768;

        protected override IWebBrowser CreatePopupWindow(string url, CefPopupFeatures popupFeatures)
        {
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
