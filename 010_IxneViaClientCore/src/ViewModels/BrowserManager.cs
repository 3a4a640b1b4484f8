using System;
using System.Windows;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// Opens and closes the web windows: the web-app windows (one per window id) and the browser
    /// window. The _OMT methods must run on the main (GUI) thread.
    /// </summary>
    public class BrowserManager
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
        /// Closes a web window.
        /// </summary>
        public void CloseWindow_OBT(Window i_Window)
        {
            i_Window?.Close();
        }
    }
}
