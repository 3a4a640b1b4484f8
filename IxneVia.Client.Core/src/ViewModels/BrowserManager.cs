using System;
using System.Windows;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.CommonUtils.Web;
using IxneVia.Client.Core.Browser;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// Opens and closes the web windows: the web-app windows (one per window id) and the browser
    /// window. The _OMT methods must run on the main (GUI) thread.
    /// </summary>
    public partial class BrowserManager
    {
        private readonly WindowsManager m_WindowsManager;

        public BrowserManager(WindowsManager i_WindowsManager)
        {
            m_WindowsManager = i_WindowsManager;
        }

        /// <summary>
        /// Throws when called off the main (GUI) thread.
        /// </summary>
        public void RequireOnMainThread()
        {
            if (Application.Current != null && !Application.Current.Dispatcher.CheckAccess())
            {
                throw new InvalidOperationException("The browser manager must be called on the main thread");
            }
        }

        /// <summary>
        /// Opens the web-app window of the type for the window id, or brings the open one to the
        /// front.
        /// </summary>
        public Window OpenWebAppWindow_OMT(Type i_WindowType, eWindowID i_WindowID)
        {
            RequireOnMainThread();
            return m_WindowsManager.OpenWindow(i_WindowType, true, i_WindowID);
        }

        /// <summary>
        /// Opens a URL for the user, in the client's browser window; without it (a build that
        /// leaves the window out) the page opens in the default browser of the system.
        /// </summary>
        public void OpenUrl_OMT(string i_Url, string i_TabName, bool i_SupressPromotions, bool i_IsDevTools, string i_DevToolsUrl, bool i_InNewTab, BrowserTabExtraData? i_ExtraData)
        {
            RequireOnMainThread();
            bool opened = false;
            openUrlInBrowserWindow(i_Url, i_IsDevTools, ref opened);
            if (!opened)
            {
                WebUtils.OpenUrlInDefaultBrowser(i_Url);
            }
        }

        partial void openUrlInBrowserWindow(string i_Url, bool i_IsDevTools, ref bool o_Opened);

        /// <summary>
        /// Opens a URL as OpenUrl_OMT does (in the tab of the given name, or a new tab), from any
        /// thread.
        /// </summary>
        public void OpenUrl_OBT(string i_Url, string i_TabName)
        {
            RunOnGUI.RunGUIAsync(() => OpenUrl_OMT(i_Url, i_TabName, false, false, null, string.IsNullOrEmpty(i_TabName), null));
        }

        /// <summary>
        /// Closes the tab of the given name, from any thread. The browser window holds one tab,
        /// which is no named tab, so none closes.
        /// </summary>
        public void CloseTabByName_OBT(string i_TabName)
        {
        }

        /// <summary>
        /// Closes a web window.
        /// </summary>
        public void CloseWindow_OBT(Window i_Window)
        {
            i_Window?.Close();
        }
    }
}
