using System.Windows;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// The browser manager's part that works on the client's browser window (WindowBrowser).
    /// </summary>
    public partial class BrowserManager
    {
        private static WindowBrowser openBrowserWindow =>
            (WindowBrowser)CommonWindowsManager.GetExistingWindowInstance(typeof(WindowBrowser), Application.Current.Windows);

        partial void openUrlInBrowserWindow(string i_Url, bool i_IsDevTools, ref bool o_Opened)
        {
            WindowBrowser window = openMainBrowserWindow();
            // A developer-tools page loads the client's own scheme, which only such a view may.
            window.browser.WebBrowser.IsDevToolsView = i_IsDevTools;
            window.Tab.NavigateByAddressText(i_Url, false);
            o_Opened = true;
        }

        /// <summary>
        /// Shows the browser window when it is hidden (or not open), else hides it.
        /// </summary>
        public void ToggleShowHideBrowserWindow()
        {
            RequireOnMainThread();
            WindowBrowser window = openBrowserWindow;
            if (window?.IsVisible == true)
            {
                window.Hide();
            }
            else
            {
                openMainBrowserWindow();
            }
        }

        private WindowBrowser openMainBrowserWindow()
        {
            return (WindowBrowser)OpenWebAppWindow_OMT(typeof(WindowBrowser), eWindowID.MainBrowser);
        }

        /// <summary>
        /// Opens the developer tools of the browser tab whose id (its browser control's hash code,
        /// as the task manager lists it) is given; nothing when no open tab has that id.
        /// </summary>
        public void OpenDevToolsByTabId(string i_TabId)
        {
            RequireOnMainThread();
            WindowBrowser window = openBrowserWindow;
            if (window != null && window.browser.GetHashCode().ToString() == i_TabId)
            {
                window.browser.WebBrowser.OpenDefaultDevTools();
            }
        }
    }
}
