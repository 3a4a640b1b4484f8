/*
 * Defines the argument types for requests to open browser, plain, message-box and web-app windows.
 * Each carries size, content or identifier fields, and some carry callbacks that handlers invoke
 * when the window changes or closes.
 */
using System;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.Enums;
using System.Windows;

namespace IxneVia.BL.Interfaces.EventArgs
{
    public class OpenBrowserWindowEventArgs : System.EventArgs
    {
        public string Url { get; set; }
        public int WindowWidth { get; set; }
        public int WindowHeight { get; set; }
        public BrowserWindowStateChangedCallback BrowserWindowStateChangedCallback { get; set; }
        public BrowserWindowUrlChangedCallback BrowserWindowUrlChangedCallback { get; set; }
        public bool WindowIsHidden { get; set; }
        public string WindowID { get; set; }
        public string ContentScript { get; set; }
    }

    public class OpenWindowEventArgs : System.EventArgs
    {
        public int WindowWidth { get; set; }
        public int WindowHeight { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public bool ShowAsDialog { get; set; }
        public bool ShowCancelButton { get; set; }
        public WindowClosedCallback WindowClosedCallback { get; set; }
        public WindowOKCallback     WindowOKCallback { get; set; }

        /// <summary>
        /// One shared instance with settable properties, so setting a value on Empty changes it for
        /// every user of Empty.
        /// </summary>
        public static readonly new OpenWindowEventArgs Empty =
            new OpenWindowEventArgs();

    }

    public class OpenMessageBoxWindowEventArgs : System.EventArgs
    {
        /// <summary>
        /// This is never assigned, so it is null. It hides System.EventArgs.Empty.
        /// </summary>
        public static readonly new OpenMessageBoxWindowEventArgs Empty;

        public string WindowID { get; set; }
        public DataStructures.MessageBoxWindowProperties MessageBoxWindowProperties { get; set; }
    }

    public class OpenGenericWebappWindowEventArgs : System.EventArgs
    {
        public static readonly new OpenGenericWebappWindowEventArgs Empty;

        public eWindowID WindowID { get; set; }
        public string Url { get; set; }
        public bool NewInstance { get; set; }
    }

}
