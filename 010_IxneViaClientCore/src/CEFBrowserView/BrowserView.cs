using System.Windows;
using Ixnevia.Cef;
using Ixnevia.Cef.Browser.Views.Controls.WPF;
using IxneVia.BL.Interfaces.Web;

namespace CEFBrowserView
{
    /// <summary>
    /// The browser control under the names the older windows and app APIs use: an IBrowserView
    /// that browses to an address through the WPF browser view's web browser.
    /// </summary>
    public abstract class BrowserView : ControlBrowserViewBase, IBrowserView
    {
        /// <summary>
        /// The nearest element above i_Child (logical tree first, then the visual tree) that is a T,
        /// or null.
        /// </summary>
        public static T FindParentOfType<T>(DependencyObject i_Child) where T : class
        {
            DependencyObject parent = i_Child.GetParentObject();
            while (parent != null && !(parent is T))
            {
                parent = parent.GetParentObject();
            }

            return parent as T;
        }

        public void NavigateTo(string i_Url)
        {
            WebBrowser.Navigate(i_Url);
        }

        public void BrowseToUrl(string i_Url)
        {
            NavigateTo(i_Url);
        }
    }
}
