using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// The window operations shared by the window managers: finding, initialising, showing and
    /// placing windows, hiding them from the taskbar, and the messages other programs (a second
    /// instance) send to the client's windows.
    /// </summary>
    public partial class CommonWindowsManager
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        private const int GWL_STYLE = -16;
        private const int GWL_EXSTYLE = -20;
        private const int WS_SYSMENU = 0x80000;
        private const int WS_EX_TOOLWINDOW = 0x80;
        private const int WS_EX_APPWINDOW = 0x40000;
        private const int WM_SETFOCUS = 0x7;
        private const int WM_COPYDATA = 74;

        private static readonly List<WeakReference<Window>> s_ODKWindows = new List<WeakReference<Window>>();

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        /// <summary>
        /// Raised for each message another program sends to the client (WM_COPYDATA), with its type
        /// and text.
        /// </summary>
        public static event Action<eWindowMessageType, string> WindowMessageReceived;

        /// <summary>
        /// The work area of the primary screen, the space left to windows.
        /// </summary>
        public static double EffectivetWidth => SystemParameters.WorkArea.Width;

        public static double EffectiveHeight => SystemParameters.WorkArea.Height;

        /// <summary>
        /// Keeps the window out of the taskbar and the Alt+Tab list.
        /// </summary>
        public static void RemoveWindowFromTaskBarAndAltTab(Window i_Window)
        {
            i_Window.ShowInTaskbar = false;
            RemoveWindowFromTaskBarAndAltTab(new WindowInteropHelper(i_Window).Handle);
        }

        public static void RemoveWindowFromTaskBarAndAltTab(IntPtr i_Hwnd)
        {
            if (i_Hwnd == IntPtr.Zero)
            {
                return;
            }

            int exStyle = GetWindowLong(i_Hwnd, GWL_EXSTYLE);
            SetWindowLong(i_Hwnd, GWL_EXSTYLE, (exStyle | WS_EX_TOOLWINDOW) & ~WS_EX_APPWINDOW);
        }

        /// <summary>
        /// Removes the system menu (and with it the caption buttons) of the window.
        /// </summary>
        public static void RemoveWindowSystemMenu(Window i_Window)
        {
            IntPtr hwnd = new WindowInteropHelper(i_Window).Handle;
            if (hwnd == IntPtr.Zero)
            {
                return;
            }

            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }

        /// <summary>
        /// Shows the window, restores it when minimised and brings it to the front; with
        /// i_Focus the window also takes the keyboard focus.
        /// </summary>
        public static void ShowAndActivateWindow(Window i_Window, bool i_Focus = true, bool i_Topmost = false)
        {
            if (i_Window == null)
            {
                return;
            }

            if (i_Window.WindowState == WindowState.Minimized)
            {
                i_Window.WindowState = WindowState.Normal;
            }

            i_Window.Show();
            i_Window.Activate();
            if (i_Topmost)
            {
                // Toggling Topmost brings the window above the others without keeping it there.
                i_Window.Topmost = true;
                i_Window.Topmost = false;
            }

            if (i_Focus)
            {
                i_Window.Focus();
            }
        }

        /// <summary>
        /// Sends the window a WM_SETFOCUS, for windows whose content takes focus on that message.
        /// </summary>
        public static void SendWMFocus(Window i_Window)
        {
            IntPtr hwnd = new WindowInteropHelper(i_Window).Handle;
            if (hwnd != IntPtr.Zero)
            {
                SendMessage(hwnd, WM_SETFOCUS, IntPtr.Zero, IntPtr.Zero);
            }
        }

        public static Rect GetWindowRect(Window i_Window)
        {
            return new Rect(i_Window.Left, i_Window.Top, i_Window.ActualWidth, i_Window.ActualHeight);
        }

        public static void SetWindowRect(Window i_Window, Rect i_Rect)
        {
            i_Window.Left = i_Rect.Left;
            i_Window.Top = i_Rect.Top;
            i_Window.Width = i_Rect.Width;
            i_Window.Height = i_Rect.Height;
        }

        /// <summary>
        /// Logs that a window (or a view inside it) was shown to the user.
        /// </summary>
        public static void AuditWindowView(string i_ViewName)
        {
            s_Logger.LogInfo("Window view: " + i_ViewName);
        }

        /// <summary>
        /// Prepares a window created outside the window manager: its owner is the main window.
        /// </summary>
        public static void InitializeWindow(Window i_Window)
        {
            Window mainWindow = Application.Current?.MainWindow;
            if (mainWindow != null && mainWindow != i_Window && mainWindow.IsLoaded)
            {
                i_Window.Owner = mainWindow;
            }
        }

        /// <summary>
        /// Shows a window and brings it to the front.
        /// </summary>
        public static void OpenWindow(Window i_Window)
        {
            ShowAndActivateWindow(i_Window);
        }

        /// <summary>
        /// The open window of the given type (and id, when one is given), or null.
        /// </summary>
        public static Window GetExistingWindowInstance(Type i_WindowType, WindowCollection i_Windows, string i_WindowID = null)
        {
            foreach (Window window in i_Windows)
            {
                if (window.GetType() != i_WindowType)
                {
                    continue;
                }

                if (window is WindowBase windowBase && windowBase.IsClosed)
                {
                    continue;
                }

                if (i_WindowID == null || GetWindowID(window) == i_WindowID)
                {
                    return window;
                }
            }

            return null;
        }

        /// <summary>
        /// The id of a client window (WindowBase or IWindowId), or null.
        /// </summary>
        public static string GetWindowID(Window i_Window)
        {
            if (i_Window is WindowBase windowBase)
            {
                return windowBase.WindowID;
            }

            return (i_Window as IWindowId)?.WindowID;
        }

        /// <summary>
        /// Whether a window whose type name or id is the given name is visible.
        /// </summary>
        public static bool IsWindowVisibleByName(string i_WindowName)
        {
            if (Application.Current == null)
            {
                return false;
            }

            return Application.Current.Windows.Cast<Window>().Any(window =>
                window.IsVisible &&
                (window.GetType().Name == i_WindowName || GetWindowID(window) == i_WindowName));
        }

        /// <summary>
        /// Keeps track of the app (ODK) windows that are open.
        /// </summary>
        public static void AddODKWinodw(Window i_Window)
        {
            lock (s_ODKWindows)
            {
                s_ODKWindows.RemoveAll(reference => !reference.TryGetTarget(out _));
                s_ODKWindows.Add(new WeakReference<Window>(i_Window));
            }
        }

        /// <summary>
        /// Handles a message another program sent to the client's listener window: a WM_COPYDATA
        /// whose dwData is the eWindowMessageType and whose data is the message text.
        /// </summary>
        public static void HandleWindowMessage(IntPtr i_Hwnd, int i_Msg, IntPtr i_WParam, IntPtr i_LParam)
        {
            if (i_Msg != WM_COPYDATA || i_LParam == IntPtr.Zero)
            {
                return;
            }

            COPYDATASTRUCT data = (COPYDATASTRUCT)Marshal.PtrToStructure(i_LParam, typeof(COPYDATASTRUCT));
            string text = data.lpData == IntPtr.Zero ? string.Empty : Marshal.PtrToStringAnsi(data.lpData, data.cbData).TrimEnd('\0');
            eWindowMessageType type = Enum.IsDefined(typeof(eWindowMessageType), data.dwData.ToInt32())
                ? (eWindowMessageType)data.dwData.ToInt32()
                : eWindowMessageType.Unkown;

            s_Logger.LogInfo("Window message received: " + type);
            WindowMessageReceived?.Invoke(type, text);
        }
    }
}
