using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// Opens, finds, hides and closes the client's windows. A window is found by its type and,
    /// where several of one type can be open, by its window id. It also holds the managers of the
    /// message boxes and of the browser windows.
    /// </summary>
    public partial class WindowsManager : CommonWindowsManager
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        private static readonly Lazy<WindowsManager> s_Instance = new Lazy<WindowsManager>(() => new WindowsManager());

        public static WindowsManager Instance => s_Instance.Value;

        private WindowsManager()
        {
            MessageAndErrorWindowsManagerObj = new MessageAndErrorWindowsManager(this);
            BrowserManagerObj = new BrowserManager(this);
            WindowVisibilityStateManager = new WindowVisibilityStateManager();
        }

        /// <summary>
        /// Opens the windows the business layer asks for (WindowsManagerBL's requests: message
        /// boxes, sign-in pages, web-app windows, the Flash download); the application center calls
        /// it once. Each kind joins as its window compiles.
        /// </summary>
        public void ListenToBusinessLayerWindowRequests()
        {
            listenToNotificationWindowRequests();
            listenToAuthorizationWindowRequests();
            listenToWebAppWindowRequests();
            listenToFlashDownloadRequests();
        }

        partial void listenToNotificationWindowRequests();

        partial void listenToAuthorizationWindowRequests();

        partial void listenToWebAppWindowRequests();

        partial void listenToFlashDownloadRequests();

        public MessageAndErrorWindowsManager MessageAndErrorWindowsManagerObj { get; private set; }

        public BrowserManager BrowserManagerObj { get; private set; }

        public WindowVisibilityStateManager WindowVisibilityStateManager { get; private set; }

        #region Open

        public T OpenWindow<T>() where T : Window
        {
            return (T)OpenWindow(typeof(T), true);
        }

        public T OpenWindow<T>(bool throwError) where T : Window
        {
            return (T)OpenWindow(typeof(T), throwError);
        }

        /// <summary>
        /// Shows the window of the type (and id), creating it when none is open, and brings it to
        /// the front. On failure the error is thrown, or, with throwError false, logged and null
        /// returned.
        /// </summary>
        public Window OpenWindow(Type i_WindowType, bool throwError = true, object i_WindowID = null)
        {
            try
            {
                Window window = GetWindowInstance(i_WindowType, false, i_WindowID);
                ShowAndActivateWindow(window);
                return window;
            }
            catch (Exception ex)
            {
                if (throwError)
                {
                    throw;
                }

                s_Logger.LogErrorEx("Failed to open window " + i_WindowType.Name, ex);
                return null;
            }
        }

        #endregion

        #region Find

        public T GetWindowInstance<T>() where T : Window
        {
            return (T)GetWindowInstance(typeof(T), false);
        }

        public T GetWindowInstance<T>(bool i_CreateNewInstance) where T : Window
        {
            return (T)GetWindowInstance(typeof(T), i_CreateNewInstance);
        }

        /// <summary>
        /// The open window of the type (and id); a new one is created when none is open, or always
        /// with i_CreateNewInstance. A new window is not shown.
        /// </summary>
        public Window GetWindowInstance(Type i_WindowType, bool i_CreateNewInstance = false, object i_WindowID = null)
        {
            string windowID = i_WindowID?.ToString();
            if (!i_CreateNewInstance)
            {
                Window existing = GetExistingWindowInstance(i_WindowType, Application.Current.Windows, windowID);
                if (existing != null)
                {
                    return existing;
                }
            }

            Window window = createWindow(i_WindowType, i_WindowID);
            if (window is WindowBase windowBase && windowBase.WindowID == null)
            {
                windowBase.WindowID = windowID;
            }

            InitializeWindow(window);
            return window;
        }

        /// <summary>
        /// A window whose constructor takes the id (an eWindowID or a string) gets it there;
        /// otherwise the parameterless constructor is used.
        /// </summary>
        private static Window createWindow(Type i_WindowType, object i_WindowID)
        {
            try
            {
                if (i_WindowID != null)
                {
                    ConstructorInfo withID = i_WindowType.GetConstructor(new[] { i_WindowID.GetType() });
                    if (withID != null)
                    {
                        return (Window)withID.Invoke(new[] { i_WindowID });
                    }

                    withID = i_WindowType.GetConstructor(new[] { typeof(string) });
                    if (withID != null)
                    {
                        return (Window)withID.Invoke(new object[] { i_WindowID.ToString() });
                    }
                }

                return (Window)Activator.CreateInstance(i_WindowType);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                throw ex.InnerException;
            }
        }

        #endregion

        #region Hide and close

        /// <summary>
        /// Hides the open window of the type (and id), if there is one.
        /// </summary>
        public void HideWindow(Type i_WindowType, object i_WindowID = null)
        {
            Window window = GetExistingWindowInstance(i_WindowType, Application.Current.Windows, i_WindowID?.ToString());
            if (window is WindowBase windowBase)
            {
                windowBase.HideWindow();
            }
            else
            {
                window?.Hide();
            }
        }

        /// <summary>
        /// Ends the open window of the type: closed with i_Close, otherwise hidden.
        /// </summary>
        public void CloseWindow<T>(bool i_Close) where T : Window
        {
            Window window = GetExistingWindowInstance(typeof(T), Application.Current.Windows);
            if (window == null)
            {
                return;
            }

            if (i_Close)
            {
                CloseWindow(window);
            }
            else
            {
                HideWindow(typeof(T));
            }
        }

        public void CloseWindow(Window i_Window)
        {
            i_Window?.Close();
        }

        #endregion
    }
}
